using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using LordeVik;
using LorlaNor.SM.FrameBrowse;
using Microsoft.Win32;
using SysLib;

namespace LorlaNor.SM.SMFrameBrowse
{
    /// <summary>
    /// The paged list window of a catalogue (FrameBrowse): the grid holds nRow rows at a time,
    /// fetched by FrameLoader from the row number nTop, and the scroll bar beside it runs over
    /// all rows of the current filter. The filter is defaultfilter, the search text typed over
    /// the list (filter) and the filter row of the grid.
    /// </summary>
    public partial class FrmFrame
    {
        private const string Hook = "WeltaLor.SM.SMFrameBrowse.FrmFrame";

        public SysObject SysObj;
        public XamDataGrid oBrowse;
        public FrameBrowseProvider FrameLoader;
        public DataTable dt = new DataTable();
        public DataRow ListInfo;
        public string defaultfilter = "1=1";
        public string filter = "";
        public Binding SourceBinding = new Binding();
        public bool isGridProcessKey;
        public int nRow = 30;
        public double nTop = 1;
        /// <summary>Columns the toolbar's "set value" button may write for all listed rows.</summary>
        public string[] CanUpdateValueFields;

        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
        private readonly DispatcherTimer timerScroll = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };

        public FrmFrame(SysObject curSysObj, string curSqlTable, string curSqlFields, string curSqlColumnOrder)
        {
            InitializeComponent();
            SysObj = curSysObj;
            oBrowse = GrdBrowse;
            FrameLoader = new FrameBrowseProvider(curSysObj, curSqlTable, curSqlFields, curSqlColumnOrder);
            timer.Tick += timer_Tick;
            timerScroll.Tick += timerScroll_Tick;
            Call.Method(Hook, "FrmFrameConstructor", null, new object[] { this, curSysObj, curSqlTable, curSqlFields, curSqlColumnOrder });
        }

        public ListToolBar ToolBar { get { return listToolBar; } }

        #region Filters
        /// <summary>The filter with the filter row of the grid added ("1=1" when blank).</summary>
        public string GetAdjFilter(string baseFilter)
        {
            string f = string.IsNullOrEmpty(baseFilter) || baseFilter.Trim() == "" ? "1=1" : baseFilter;
            string grid = GridFilter();
            return grid == "" ? f : "(" + f + ") AND (" + grid + ")";
        }

        /// <summary>What narrows the list besides defaultfilter: the search and the filter row.</summary>
        public string GetCurrentFilter()
        {
            string f = string.IsNullOrEmpty(filter) || filter.Trim() == "" ? "1=1" : filter;
            string grid = GridFilter();
            return grid == "" ? f : "(" + f + ") AND (" + grid + ")";
        }

        private string ShownFilter()
        {
            string f = string.IsNullOrEmpty(defaultfilter) || defaultfilter.Trim() == "" ? "1=1" : defaultfilter;
            return string.IsNullOrEmpty(filter) || filter.Trim() == "" ? f : "(" + f + ") AND (" + filter + ")";
        }

        /// <summary>The conditions of the grid's filter row written as SQL.</summary>
        private string GridFilter()
        {
            if (GrdBrowse.FieldLayouts.Count == 0) return "";
            var parts = new StringBuilder();
            foreach (RecordFilter rf in GrdBrowse.FieldLayouts[0].RecordFilters)
            {
                var conditions = rf.Conditions.OfType<ComparisonCondition>()
                    .Select(c => ConditionSql(rf.FieldName, c)).Where(x => x != "").ToList();
                if (conditions.Count == 0) continue;
                string op = rf.Conditions.LogicalOperator == LogicalOperator.Or ? " OR " : " AND ";
                parts.Append(parts.Length == 0 ? "" : " AND ").Append("(" + string.Join(op, conditions) + ")");
            }
            return parts.ToString();
        }

        internal static string ConditionSql(string field, ComparisonCondition c)
        {
            if (string.IsNullOrEmpty(field) || c.Value == null) return "";
            string column = "[" + field.Replace("]", "]]") + "]";
            string text = c.Value is DateTime ? ((DateTime)c.Value).ToString("yyyyMMdd") : Convert.ToString(c.Value, CultureInfo.InvariantCulture);
            string literal = c.Value is decimal || c.Value is double || c.Value is int || c.Value is long ? text : "N'" + text.Replace("'", "''") + "'";
            string like = text.Replace("'", "''").Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]");
            switch (c.Operator)
            {
                case ComparisonOperator.Equals: return column + " = " + literal;
                case ComparisonOperator.NotEquals: return column + " <> " + literal;
                case ComparisonOperator.LessThan: return column + " < " + literal;
                case ComparisonOperator.LessThanOrEqualTo: return column + " <= " + literal;
                case ComparisonOperator.GreaterThan: return column + " > " + literal;
                case ComparisonOperator.GreaterThanOrEqualTo: return column + " >= " + literal;
                case ComparisonOperator.Contains: return column + " LIKE N'%" + like + "%'";
                case ComparisonOperator.DoesNotContain: return column + " NOT LIKE N'%" + like + "%'";
                case ComparisonOperator.StartsWith: return column + " LIKE N'" + like + "%'";
                case ComparisonOperator.DoesNotStartWith: return column + " NOT LIKE N'" + like + "%'";
                case ComparisonOperator.EndsWith: return column + " LIKE N'%" + like + "'";
                case ComparisonOperator.DoesNotEndWith: return column + " NOT LIKE N'%" + like + "'";
                case ComparisonOperator.Like: return column + " LIKE N'" + text.Replace("'", "''").Replace('*', '%').Replace('?', '_') + "'";
                case ComparisonOperator.NotLike: return column + " NOT LIKE N'" + text.Replace("'", "''").Replace('*', '%').Replace('?', '_') + "'";
            }
            return "";
        }
        #endregion

        #region Loading frames
        /// <summary>Loads the frame from row nTop again under the current filters.</summary>
        public void ReloadData()
        {
            if (Call.Method(Hook, "ReloadData1", null, new object[] { this }) != null) return;
            int index = GrdBrowse.ActiveRecord != null ? GrdBrowse.ActiveRecord.Index : 0;
            isGridProcessKey = true;
            try
            {
                DataTable rows = FrameLoader.GetFrame(GetAdjFilter(ShownFilter()), Math.Max(1, nTop), nRow);
                double count = FrameLoader.GetRowCount();
                if (rows.Rows.Count == 0 && nTop > 1 && count > 0)
                {
                    nTop = Math.Max(1, count - nRow + 1);
                    rows = FrameLoader.GetFrame(Math.Max(1, nTop), nRow);
                }
                Fill(rows, count);
                Activate(index);
            }
            finally { isGridProcessKey = false; }
        }

        /// <summary>Loads the frame that holds NewRow (found by the key columns) and selects it.</summary>
        public void ReloadData(DataRow NewRow)
        {
            if (Call.Method(Hook, "ReloadData2", null, new object[] { this, NewRow }) != null) return;
            if (NewRow == null || ListInfo == null) { ReloadData(); return; }
            isGridProcessKey = true;
            try
            {
                string[] keys = ListInfo["key"].ToString().Split(';').Select(k => k.Trim()).Where(k => k != "").ToArray();
                string where = string.Join(" AND ", keys.Select(k => "[" + k + "] = " + SqlLiteral(NewRow[k])));
                FrameLoader.GetFrame(GetAdjFilter(ShownFilter()), 1, 1);
                DataTable rows = FrameLoader.SearchFrame(GetAdjFilter(ShownFilter()), where, nRow);
                if (rows.Rows.Count == 0) { ReloadData(); return; }
                double first;
                if (rows.Columns.Contains("row_number") && double.TryParse(rows.Rows[0]["row_number"].ToString(), out first)) nTop = first;
                Fill(rows, FrameLoader.GetRowCount());
                DataRecord found = GrdBrowse.Records.OfType<DataRecord>().FirstOrDefault(r =>
                    keys.All(k => ((DataRowView)r.DataItem)[k].ToString().Trim() == NewRow[k].ToString().Trim()));
                if (found != null) GrdBrowse.ActiveRecord = found;
                else Activate(0);
            }
            finally { isGridProcessKey = false; }
        }

        private static string SqlLiteral(object v)
        {
            if (v is DateTime) return "'" + ((DateTime)v).ToString("yyyyMMdd") + "'";
            return "N'" + Convert.ToString(v, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
        }

        private void Fill(DataTable rows, double count)
        {
            dt.Clear();
            dt.Merge(rows);
            Scr.Maximum = Math.Max(1, count);
            Scr.Value = Math.Min(Math.Max(1, nTop), Scr.Maximum);
            RefreshData();
        }

        private void Activate(int index)
        {
            if (GrdBrowse.Records.Count == 0) return;
            GrdBrowse.ActiveRecord = GrdBrowse.Records[Math.Max(0, Math.Min(index, GrdBrowse.Records.Count - 1))];
        }

        /// <summary>Brings the toolbar and the active row in line with the rows now shown.</summary>
        public void RefreshData()
        {
            if (Call.Method(Hook, "RefreshData", null, new object[] { this }) != null) return;
            ToolBar.NumberRecord = dt.Rows.Count;
            if (GrdBrowse.ActiveRecord == null && GrdBrowse.Records.Count > 0) GrdBrowse.ActiveRecord = GrdBrowse.Records[0];
        }

        /// <summary>All rows of the list under the current filters, not only the frame shown.</summary>
        public DataTable GetAllData()
        {
            DataTable hooked = Call.Method(Hook, "GetAllData", null, new object[] { this }) as DataTable;
            if (hooked != null) return hooked;
            FrameLoader.GetFrame(GetAdjFilter(ShownFilter()), 1, 1);
            double count = FrameLoader.GetRowCount();
            return FrameLoader.GetFrame(1, Math.Max(1, count));
        }

        /// <summary>
        /// Runs a while after the filter row changed (and when the toolbar asks): the list is
        /// fetched again from its first row under the new filters.
        /// </summary>
        public void timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            if (Call.Method(Hook, "timer_Tick", null, new object[] { this, sender, e }) != null) return;
            nTop = 1;
            ReloadData();
        }

        private void timerScroll_Tick(object sender, EventArgs e)
        {
            timerScroll.Stop();
            if (Call.Method(Hook, "timerScroll_Tick", null, new object[] { this, sender, e }) != null) return;
            double top = Math.Max(1, Math.Min(Scr.Value, Scr.Maximum - nRow + 1));
            if (top == nTop) return;
            nTop = top;
            isGridProcessKey = true;
            try
            {
                DataTable rows = FrameLoader.GetFrame(nTop, nRow);
                dt.Clear();
                dt.Merge(rows);
                RefreshData();
                Activate(0);
            }
            finally { isGridProcessKey = false; }
        }

        /// <summary>Moves the frame by delta rows, keeping the cursor on the edge row.</summary>
        private void MoveFrame(double delta, bool toLast)
        {
            double top = Math.Max(1, Math.Min(nTop + delta, Scr.Maximum - nRow + 1));
            if (top == nTop) return;
            nTop = top;
            isGridProcessKey = true;
            try
            {
                dt.Clear();
                dt.Merge(FrameLoader.GetFrame(nTop, nRow));
                Scr.Value = nTop;
                RefreshData();
                Activate(toLast ? GrdBrowse.Records.Count - 1 : 0);
            }
            finally { isGridProcessKey = false; }
        }
        #endregion

        #region Window events
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Call.Method(Hook, "Window_Loaded", null, new object[] { this, sender, e }) != null) return;
            int n;
            if (ListInfo != null && ListInfo.Table.Columns.Contains("nrow") && int.TryParse(ListInfo["nrow"].ToString(), out n) && n > 0) nRow = n;
            ReloadData();
            GrdBrowse.Focus();
        }

        private void Form_Unloaded(object sender, RoutedEventArgs e)
        {
            timer.Stop();
            timerScroll.Stop();
            Call.Method(Hook, "Form_Unloaded", null, new object[] { this, sender, e });
        }

        private void Form_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Call.Method(Hook, "Form_SizeChanged", null, new object[] { this, sender, e });
        }

        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Call.Method(Hook, "Form_PreviewKeyDown", null, new object[] { this, sender, e }) != null) return;
            if (isGridProcessKey || !GrdBrowse.IsKeyboardFocusWithin || !(GrdBrowse.ActiveRecord is DataRecord)) return;
            int index = GrdBrowse.ActiveRecord.Index, last = GrdBrowse.Records.Count - 1;
            if (e.Key == Key.Down && index == last) { MoveFrame(1, true); e.Handled = true; }
            else if (e.Key == Key.Up && index == 0 && nTop > 1) { MoveFrame(-1, false); e.Handled = true; }
            else if (e.Key == Key.PageDown && index == last) { MoveFrame(nRow - 1, true); e.Handled = true; }
            else if (e.Key == Key.PageUp && index == 0 && nTop > 1) { MoveFrame(-(nRow - 1), false); e.Handled = true; }
            else if (e.Key == Key.Home && Keyboard.Modifiers == ModifierKeys.Control) { MoveFrame(-nTop, false); e.Handled = true; }
            else if (e.Key == Key.End && Keyboard.Modifiers == ModifierKeys.Control) { MoveFrame(Scr.Maximum, true); e.Handled = true; }
            else if (e.Key == Key.S && Keyboard.Modifiers == ModifierKeys.Control) { ExportToExcel(); e.Handled = true; }
        }

        /// <summary>Typing over the list opens the search box with the first character.</summary>
        private void Form_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!GrdBrowse.IsKeyboardFocusWithin || GrdBrowse.ActiveCell != null && GrdBrowse.ActiveCell.IsInEditMode) return;
            if (string.IsNullOrEmpty(e.Text) || char.IsControl(e.Text[0]) || ListInfo == null) return;
            var search = new FrmSearch(this, e.Text) { PlacementTarget = GrdBrowse, Placement = PlacementMode.Bottom };
            search.IsOpen = true;
            search.txtValue.Text = e.Text;
            search.txtValue.CaretIndex = e.Text.Length;
            search.txtValue.Focus();
            search.isProcessTimer = true;
            search.KeyTimer.Start();
            e.Handled = true;
        }

        private void GrdBrowse_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Call.Method(Hook, "GrdBrowse_PreviewMouseWheel", null, new object[] { this, sender, e }) != null) return;
            if (isGridProcessKey || !(GrdBrowse.ActiveRecord is DataRecord)) return;
            int index = GrdBrowse.ActiveRecord.Index;
            if (e.Delta < 0 && index == GrdBrowse.Records.Count - 1) { MoveFrame(3, true); e.Handled = true; }
            else if (e.Delta > 0 && index == 0 && nTop > 1) { MoveFrame(-3, false); e.Handled = true; }
        }

        private void GrdBrowse_RecordFilterChanged(object sender, RecordFilterChangedEventArgs e)
        {
            if (Call.Method(Hook, "GrdBrowse_RecordFilterChanged", null, new object[] { this, sender, e }) != null) return;
            timer.Stop();
            timer.Start();
        }

        private void GrdBrowse_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            if (isGridProcessKey || !(e.Record is DataRecord)) return;
            var view = ((DataRecord)e.Record).DataItem as DataRowView;
            double number;
            if (view != null && view.Row.Table.Columns.Contains("row_number") && double.TryParse(view["row_number"].ToString(), out number))
            {
                isGridProcessKey = true;
                Scr.Value = Math.Min(Math.Max(1, number), Scr.Maximum);
                isGridProcessKey = false;
            }
        }

        private void Scr_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (Call.Method(Hook, "Scr_ValueChanged", null, new object[] { this, sender, e }) != null) return;
            if (isGridProcessKey) return;
            if (e.NewValue >= nTop && e.NewValue < nTop + nRow) return;
            timerScroll.Stop();
            timerScroll.Start();
        }
        #endregion

        #region Export
        public void ExportToExcel()
        {
            ExportToExcel(false);
        }

        /// <summary>Writes every row of the list (not only the frame) to an Excel file the user names.</summary>
        public void ExportToExcel(bool isShowAll)
        {
            if (Call.Method(Hook, "ExportToExcel2", null, new object[] { this, isShowAll }) != null) return;
            var dialog = new SaveFileDialog
            {
                FileName = SysFunc.RemoveSpecialCharacter(SysFunc.Cat_Dau(Title ?? "")),
                Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx",
                Title = "Save a file"
            };
            if (dialog.ShowDialog() != true || string.IsNullOrEmpty(dialog.FileName)) return;
            isGridProcessKey = true;
            try
            {
                dt.Clear();
                dt.Merge(GetAllData());
                new GridViewExporter().Export(GrdBrowse, dialog.FileName, isShowAll, StartupBase.SysObj);
            }
            finally
            {
                isGridProcessKey = false;
                System.IO.Directory.SetCurrentDirectory(SysFunc.AppPath);
                ReloadData();
            }
        }
        #endregion
    }
}
