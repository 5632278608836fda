using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using DalnoLio;

namespace SmVcLib4
{
    /// <summary>
    /// The voucher lines: their order (stt_rec0, "001", "002", ...), inserting, copying and moving
    /// lines, the warehouse and inventory account of a line.
    /// </summary>
    public partial class FormTrans
    {
        #region Lines
        private static DataView LinesOf(DataPresenterBase grd)
        {
            return grd == null ? null : grd.DataSource as DataView;
        }

        private static string Stt_rec0(int n)
        {
            return n.ToString("000");
        }

        private static int MaxStt_rec0(DataView view)
        {
            int max = 0;
            foreach (DataRowView r in view)
                max = Math.Max(max, StartUpTrans.ToInt(r["stt_rec0"], 0));
            return max;
        }

        private static void Activate(DataPresenterBase grd, DataRow row, string field)
        {
            DataRecord rec = grd.Records.OfType<DataRecord>().FirstOrDefault(x => x.DataItem is DataRowView && ((DataRowView)x.DataItem).Row == row);
            if (rec == null) return;
            grd.ActiveRecord = rec;
            if (!string.IsNullOrEmpty(field) && rec.Cells.Any(c => c.Field.Name == field))
            {
                grd.ActiveCell = rec.Cells[field];
                grd.ExecuteCommand(DataPresenterCommands.StartEditMode);
            }
        }

        /// <summary>
        /// Inserts a line before the active line: newRow adds the line to the voucher's lines,
        /// then it takes the active line's place in the order and its field gets the cursor.
        /// Without an active line the new line stays last.
        /// </summary>
        public void InsertRecord(Action newRow, DataGridView grd, string field)
        {
            if (newRow == null || grd == null) return;
            DataView view = LinesOf(grd);
            grd.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            DataRecord active = grd.ActiveRecord as DataRecord;
            DataRow activeRow = active != null && active.DataItem is DataRowView ? ((DataRowView)active.DataItem).Row : null;
            HashSet<DataRow> before = view == null ? new HashSet<DataRow>() : new HashSet<DataRow>(view.Cast<DataRowView>().Select(r => r.Row));
            newRow();
            if (view == null) return;
            DataRow added = view.Cast<DataRowView>().Select(r => r.Row).FirstOrDefault(r => !before.Contains(r));
            if (added == null) return;
            if (activeRow != null && view.Table.Columns.Contains("stt_rec0"))
            {
                int at = StartUpTrans.ToInt(activeRow["stt_rec0"], 0);
                foreach (DataRow r in before)
                {
                    int n = StartUpTrans.ToInt(r["stt_rec0"], 0);
                    if (n >= at) r["stt_rec0"] = Stt_rec0(n + 1);
                }
                added["stt_rec0"] = Stt_rec0(at);
            }
            Activate(grd, added, field);
        }

        /// <summary>
        /// Adds a copy of each selected line after the last line, in their order, and puts the
        /// cursor on the last copy's activecolumn.
        /// </summary>
        public void CopyRecord(DataRecord[] records, DataGridView grd, string activecolumn)
        {
            if (records == null || records.Length == 0 || grd == null) return;
            DataView view = LinesOf(grd);
            if (view == null) return;
            grd.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            bool numbered = view.Table.Columns.Contains("stt_rec0");
            int next = numbered ? MaxStt_rec0(view) : 0;
            DataRow last = null;
            foreach (DataRecord rec in records.OrderBy(r => r.Index))
            {
                DataRowView source = rec.DataItem as DataRowView;
                if (source == null) continue;
                DataRow copy = view.Table.NewRow();
                copy.ItemArray = source.Row.ItemArray;
                if (numbered) copy["stt_rec0"] = Stt_rec0(++next);
                view.Table.Rows.Add(copy);
                last = copy;
            }
            if (last != null) Activate(grd, last, activecolumn);
        }

        /// <summary>
        /// Moves a line one place up (Ctrl+Up) by exchanging its stt_rec0 with the line above.
        /// </summary>
        public void MoveUp(DataRecord record)
        {
            MoveLine(record, -1);
        }

        /// <summary>
        /// Moves a line one place down (Ctrl+Down).
        /// </summary>
        public void MoveDown(DataRecord record)
        {
            MoveLine(record, 1);
        }

        private void MoveLine(DataRecord record, int step)
        {
            if (record == null || !(record.DataItem is DataRowView)) return;
            DataPresenterBase grd = record.DataPresenter;
            DataView view = LinesOf(grd);
            if (view == null || !view.Table.Columns.Contains("stt_rec0")) return;
            grd.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            List<DataRow> rows = view.Cast<DataRowView>().Select(r => r.Row).OrderBy(r => r["stt_rec0"].ToString()).ToList();
            DataRow row = ((DataRowView)record.DataItem).Row;
            int i = rows.IndexOf(row), j = i + step;
            if (i < 0 || j < 0 || j >= rows.Count) return;
            string field = grd.ActiveCell != null ? grd.ActiveCell.Field.Name : null;
            object a = row["stt_rec0"];
            row["stt_rec0"] = rows[j]["stt_rec0"];
            rows[j]["stt_rec0"] = a;
            Activate(grd, row, field);
        }

        internal void MoveActiveLine(bool up)
        {
            BasicGridView grd = ActiveGrid();
            if (grd == null) return;
            if (up) MoveUp(grd.ActiveRecord as DataRecord); else MoveDown(grd.ActiveRecord as DataRecord);
        }

        /// <summary>
        /// The lines grid the menu acts on: the one holding the keyboard focus, else the first
        /// grid of the window.
        /// </summary>
        private BasicGridView ActiveGrid()
        {
            DependencyObject focused = Keyboard.FocusedElement as DependencyObject;
            while (focused != null && !(focused is BasicGridView))
                focused = focused is Visual ? VisualTreeHelper.GetParent(focused) : LogicalTreeHelper.GetParent(focused);
            if (focused != null) return (BasicGridView)focused;
            return FindGrid(this);
        }

        private static BasicGridView FindGrid(DependencyObject parent)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is BasicGridView) return (BasicGridView)child;
                DependencyObject d = child as DependencyObject;
                BasicGridView found = d == null ? null : FindGrid(d);
                if (found != null) return found;
            }
            return null;
        }

        internal void MultiRecordAction(string action)
        {
            if (!IsEditMode) return;
            BasicGridView grd = ActiveGrid();
            if (grd != null) OnMultiRecordAction(grd, action);
        }

        internal void ImportInv(string name)
        {
            if (IsEditMode) return;
            try
            {
                OnImportInv(name);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        #region Warehouse and account of a line
        /// <summary>
        /// The inventory account of an item in a warehouse: the warehouse's own account (dmkho.tk_dl,
        /// for agent warehouses) when it has one, otherwise the item's (dmvt.tk_vt); "" when
        /// neither is found.
        /// </summary>
        public string check_tk(string ma_kho, string ma_vt)
        {
            SqlCommand cmd = new SqlCommand("SELECT ISNULL(NULLIF(LTRIM(RTRIM((SELECT tk_dl FROM dmkho WHERE ma_kho = @ma_kho))), ''), (SELECT tk_vt FROM dmvt WHERE ma_vt = @ma_vt))");
            cmd.Parameters.Add("@ma_kho", SqlDbType.VarChar).Value = (ma_kho ?? "").Trim();
            cmd.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = (ma_vt ?? "").Trim();
            object o = Sql.ExcuteScalar(cmd);
            return o == null || o == DBNull.Value ? "" : o.ToString().Trim();
        }

        /// <summary>
        /// The inventory account of every warehouse and item pair of the lines (columns ma_kho,
        /// ma_vt, tk_vt), as check_tk gives it.
        /// </summary>
        public DataTable GetListTk_vt(DataTable lines, string khoField, string vtField)
        {
            DataTable result = new DataTable();
            result.Columns.Add("ma_kho", typeof(string));
            result.Columns.Add("ma_vt", typeof(string));
            result.Columns.Add("tk_vt", typeof(string));
            if (lines == null || !lines.Columns.Contains(khoField) || !lines.Columns.Contains(vtField)) return result;
            var pairs = lines.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted)
                .Select(r => new { kho = r[khoField].ToString().Trim(), vt = r[vtField].ToString().Trim() })
                .Where(p => p.vt != "").Distinct();
            foreach (var p in pairs)
                result.Rows.Add(p.kho, p.vt, check_tk(p.kho, p.vt));
            result.AcceptChanges();
            return result;
        }

        /// <summary>
        /// When the user may use only one warehouse (fixed catalogue, dmfix), puts it in the
        /// line's field.
        /// </summary>
        public void LoadDmfixDmkho(DataRow row, string field)
        {
            if (row == null || !row.Table.Columns.Contains(field) || SysO == null) return;
            DataTable info = SysO.GetDmdmInfo("dmkho");
            if (info == null || info.Rows.Count == 0) return;
            string code = FixedCode(info.Rows[0], "");
            if (code != null) row[field] = code;
        }

        /// <summary>
        /// Applies the fixed warehouse to a warehouse box of the lines when it gets used; in a
        /// window not yet loaded this waits for Loaded.
        /// </summary>
        public void CheckDmfixDmkho(AutoCompleteTextBox txt)
        {
            if (txt == null || !IsDmFix(txt.Listinfo)) return;
            if (!IsLoaded)
            {
                RoutedEventHandler h = null;
                h = (s, e) => { Loaded -= h; UpdateDmFix(txt); };
                Loaded += h;
                return;
            }
            UpdateDmFix(txt);
        }

        /// <summary>
        /// A box whose list is fixed to a single row takes that code and locks.
        /// </summary>
        private static void UpdateDmFix(AutoCompleteTextBox txt)
        {
            string code = FixedCode(txt.Listinfo, txt.GetFilter());
            if (code == null) return;
            txt.Text = code;
            txt.IsReadOnly = true;
        }

        /// <summary>
        /// True when the catalogue is marked as fixed (dmdm.dmfix = 1): the user sees only the
        /// rows assigned to him.
        /// </summary>
        private static bool IsDmFix(DataRow listinfo)
        {
            return listinfo != null && listinfo.Table.Columns.Contains("dmfix") && listinfo["dmfix"].ToString().Trim() == "1";
        }

        /// <summary>
        /// The code of the only row a fixed catalogue shows under its filter (and the box's
        /// filter); null when the catalogue is not fixed or shows no row or several.
        /// </summary>
        private static string FixedCode(DataRow listinfo, string filter)
        {
            if (!IsDmFix(listinfo)) return null;
            string key = listinfo.Table.Columns.Contains("key") ? listinfo["key"].ToString().Trim() : "";
            string view = listinfo.Table.Columns.Contains("table_view") ? listinfo["table_view"].ToString().Trim() : "";
            if (key == "" || view == "") return null;
            string where = string.IsNullOrEmpty(filter) || filter.Trim() == ""
                ? (listinfo.Table.Columns.Contains("filter") ? listinfo["filter"].ToString().Trim() : "") : filter;
            if (where == "") where = "1=1";
            DataSet ds = Sql.ExcuteReader(new SqlCommand(string.Format("SELECT TOP 2 {0} FROM {1} WHERE {2}", key, view, where)));
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count != 1) return null;
            return ds.Tables[0].Rows[0][0].ToString().Trim();
        }
        #endregion
    }
}
