using System;
using System.Data;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SysObject = SysLib.SysObject;

namespace SmVoucherLib
{
    /// <summary>
    /// The free-code fields of a voucher's lines, as the voucher options set them (SysObject's
    /// FreeCodeInfo, loaded from dmdtcb and edited with the voucher's options in dmctct): per
    /// voucher code one row per field, ma_dm naming the field with the prefix "m_" (m_ma_td1 is
    /// the line field ma_td1), its captions (caption, caption2), its width, whether it is used
    /// (status for the first lines grid, status2 for the second) and whether a new line takes its
    /// value from the line before (carry).
    /// </summary>
    public static class FreeCodeFieldLib
    {
        /// <summary>
        /// The free-code rows of the voucher code; an empty table when the options are not loaded.
        /// </summary>
        public static DataTable GetFreeCodeInfo(SysObject sysObj, string ma_ct)
        {
            DataTable info = sysObj == null ? null : sysObj.FreeCodeInfo;
            if (info == null) return new DataTable();
            DataTable result = info.Clone();
            if (!info.Columns.Contains("ma_ct") || !info.Columns.Contains("ma_dm")) return result;
            string code = (ma_ct ?? "").Trim();
            foreach (DataRow r in info.Rows)
                if (r.RowState != DataRowState.Deleted && r["ma_ct"].ToString().Trim().Equals(code, StringComparison.OrdinalIgnoreCase))
                    result.ImportRow(r);
            return result;
        }

        /// <summary>
        /// Sets up the free-code fields of a lines grid (the voucher's detail grid, or the lines
        /// grid of its browse) for grid number n of the voucher (1 the lines, 2 the second lines
        /// table): a used field shows with the caption of the language and its width, and is added
        /// when the grid's rows have it but the grid has no field for it; an unused one is hidden.
        /// </summary>
        public static void InitFreeCodeField(SysObject sysObj, DataPresenterBase grid, string ma_ct, int n)
        {
            if (grid == null || grid.FieldLayouts.Count == 0) return;
            DataTable info = GetFreeCodeInfo(sysObj, ma_ct);
            DataView source = grid.DataSource as DataView;
            bool vie = (StartupBase.M_LAN ?? "V").Trim().ToUpper() != "E";
            foreach (DataRow r in info.Rows)
            {
                string name = FieldName(r);
                if (name == "") continue;
                bool used = IsUsed(r, n);
                foreach (FieldLayout layout in grid.FieldLayouts)
                {
                    Field field = layout.Fields.FirstOrDefault(f => name.Equals(f.Name, StringComparison.OrdinalIgnoreCase));
                    if (field == null)
                    {
                        if (!used || source == null || !source.Table.Columns.Contains(name)) continue;
                        field = new Field(name);
                        layout.Fields.Add(field);
                    }
                    if (!used)
                    {
                        field.Visibility = Visibility.Collapsed;
                        continue;
                    }
                    field.Visibility = Visibility.Visible;
                    string caption = Text(r, vie ? "caption" : "caption2");
                    if (caption != "") field.Label = caption;
                    decimal width = Number(r, "width");
                    if (width > 0) field.Width = new FieldLength((double)width);
                }
            }
        }

        /// <summary>
        /// Gives a new line (not yet added to the lines) the values of the used free-code fields
        /// marked carry from the last line of the voucher's lines view.
        /// </summary>
        public static void CarryFreeCodeFields(SysObject sysObj, string ma_ct, DataView lines, DataRow newRow, int n)
        {
            if (lines == null || newRow == null || lines.Count == 0) return;
            DataRowView last = lines[lines.Count - 1];
            if (last.Row == newRow) { if (lines.Count == 1) return; last = lines[lines.Count - 2]; }
            foreach (DataRow r in GetFreeCodeInfo(sysObj, ma_ct).Rows)
            {
                string name = FieldName(r);
                if (name == "" || !IsUsed(r, n) || Number(r, "carry") == 0) continue;
                if (!newRow.Table.Columns.Contains(name) || !lines.Table.Columns.Contains(name) || newRow.Table.Columns[name].ReadOnly) continue;
                newRow[name] = last[name];
            }
        }

        private static string FieldName(DataRow r)
        {
            string name = r["ma_dm"].ToString().Trim();
            return name.StartsWith("m_", StringComparison.OrdinalIgnoreCase) ? name.Substring(2) : name;
        }

        private static bool IsUsed(DataRow r, int n)
        {
            string column = n > 1 && r.Table.Columns.Contains("status" + n) ? "status" + n : "status";
            if (!r.Table.Columns.Contains(column) || r[column] == DBNull.Value) return false;
            object v = r[column];
            if (v is bool) return (bool)v;
            decimal d;
            return decimal.TryParse(v.ToString(), out d) ? d != 0 : v.ToString().Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        private static string Text(DataRow r, string column)
        {
            return r.Table.Columns.Contains(column) ? r[column].ToString().Trim() : "";
        }

        private static decimal Number(DataRow r, string column)
        {
            decimal d;
            return r.Table.Columns.Contains(column) && decimal.TryParse(r[column].ToString(), out d) ? d : 0;
        }
    }
}
