using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor.SM.FormBrowse;
using SysLib;

namespace LorlaNor
{
    /// <summary>
    /// Browse strings and grids. A browse string lists columns separated by ';', each
    /// "name:option:option...": a number is the width, H=text the caption, F=n the decimals,
    /// E editable, D date, N number, N0/N1 amounts in the M_IP_TIEN/M_IP_TIEN_NT format (I0 hides
    /// zeros), NE rate box, IV hidden, FL fixed at the left, HL/HC/HR aligned and read-only, and
    /// S, AVERAGE, MAX, MIN, COUNT the total shown under the column.
    /// </summary>
    public static partial class SysFunc
    {
        /// <summary>The field names of a browse string joined by commas, for a SELECT list.</summary>
        public static string GetFieldFromStrBrowse(string _Fields)
        {
            return string.Join(",", BrowseEntries(_Fields).Select(e => e[0]));
        }

        internal static List<string[]> BrowseEntries(string strBrowse)
        {
            return (strBrowse ?? "").Split(';').Select(x => x.Trim()).Where(x => x != "")
                .Select(x => x.Split(':').Select(p => p.Trim()).ToArray()).ToList();
        }

        public static FieldLayout CreateFieldLayout(SysObject SysObj, XamDataGrid GrdBrowse, string strBrowse, DataTable dt)
        {
            return CreateFieldLayout(SysObj, GrdBrowse, strBrowse, dt, false);
        }

        public static FieldLayout CreateFieldLayout(XamDataGrid GrdBrowse, string strBrowse, DataTable dt)
        {
            return CreateFieldLayout(StartupBase.SysObj, GrdBrowse, strBrowse, dt, false);
        }

        /// <summary>
        /// The layout of the browse string: its columns in order, then the other columns of the
        /// table hidden, so every cell of a row can still be read. A frame browse (paged list)
        /// does not allow editing.
        /// </summary>
        public static FieldLayout CreateFieldLayout(SysObject SysObj, XamDataGrid GrdBrowse, string strBrowse, DataTable dt, bool isFrameBrowse)
        {
            var layout = new FieldLayout();
            var names = new List<string>();
            foreach (string[] entry in BrowseEntries(strBrowse))
            {
                if (names.Contains(entry[0])) continue;
                names.Add(entry[0]);
                Field field = new Field(entry[0]);
                if (dt != null && dt.Columns.Contains(entry[0])) field.DataType = dt.Columns[entry[0]].DataType;
                bool hideZero = entry.Any(x => x.ToUpper() == "I0");
                for (int i = 1; i < entry.Length; i++)
                    ApplyBrowseOption(field, entry[i], hideZero, isFrameBrowse);
                if (field.Label == null) field.Label = entry[0];
                layout.Fields.Add(field);
            }
            if (dt != null)
                foreach (DataColumn column in dt.Columns)
                    if (!names.Contains(column.ColumnName))
                        layout.Fields.Add(new Field(column.ColumnName) { DataType = column.DataType, Visibility = Visibility.Collapsed });
            layout.Settings.AutoGenerateFields = false;
            return layout;
        }

        private static void ApplyBrowseOption(Field field, string option, bool hideZero, bool isFrameBrowse)
        {
            int eq = option.IndexOf('=');
            if (eq >= 0)
            {
                string key = option.Substring(0, eq).Trim().ToUpper();
                string value = option.Substring(eq + 1);
                if (key == "H") field.Label = value;
                else if (key == "F")
                {
                    int decimals;
                    int.TryParse(value.Trim(), out decimals);
                    string format = "#,##0" + (decimals > 0 ? "." + new string('0', decimals) : "");
                    SetNumberFormat(field, format + (hideZero ? ";-" + format + ";#" : ""), decimals);
                }
                return;
            }
            switch (option.ToUpper())
            {
                case "E": if (!isFrameBrowse) field.Settings.AllowEdit = true; break;
                case "D": field.Settings.EditorType = typeof(DateTextBox); break;
                case "N": field.Settings.EditorType = typeof(NumericTextBox); break;
                case "N0":
                case "N1":
                    string format = (string)Sys.Option[option.ToUpper() == "N0" ? "M_IP_TIEN" : "M_IP_TIEN_NT"];
                    SetNumberFormat(field, format + (hideZero ? ";-" + format + ";#" : ""), GetFormatDecimal(format));
                    break;
                case "NE": field.Settings.EditorType = typeof(ExRateTextBox); break;
                case "IV": field.Visibility = Visibility.Collapsed; break;
                case "FL":
                    field.FixedLocation = FixedFieldLocation.FixedToNearEdge;
                    field.FixedButtonVisibility = Visibility.Visible;
                    break;
                case "HL": SetAlignment(field, HorizontalAlignment.Left, "HL"); break;
                case "HC": SetAlignment(field, HorizontalAlignment.Center, "HC"); break;
                case "HR": SetAlignment(field, HorizontalAlignment.Right, "HR"); break;
                default:
                    double width;
                    if (double.TryParse(option, NumberStyles.Any, CultureInfo.InvariantCulture, out width) && width > 0)
                        field.Width = new FieldLength(width);
                    break;
            }
        }

        private static void SetNumberFormat(Field field, string format, int decimals)
        {
            var style = new Style(typeof(XamNumericEditor));
            style.Setters.Add(new Setter(XamNumericEditor.FormatProperty, format));
            style.Setters.Add(new Setter(XamNumericEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture));
            style.Setters.Add(new Setter(XamMaskedEditor.MaskProperty, "{double:-18." + decimals + "}"));
            field.Settings.EditorStyle = style;
            field.Settings.AllowSummaries = true;
            field.Tag = "{0:" + format + "}";
        }

        private static void SetAlignment(Field field, HorizontalAlignment alignment, string tag)
        {
            var style = new Style(typeof(XamTextEditor));
            style.Setters.Add(new Setter(ValueEditor.IsReadOnlyProperty, true));
            style.Setters.Add(new Setter(System.Windows.Controls.Control.HorizontalContentAlignmentProperty, alignment));
            style.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, alignment));
            field.Settings.EditorStyle = style;
            field.Tag = tag;
        }

        /// <summary>
        /// Puts the totals the browse string asks for (S sum, AVERAGE, MAX, MIN, COUNT) under the
        /// columns of the grid's first layout, replacing the totals put there before.
        /// </summary>
        public static void CreateSumFieldList(SysObject SysObj, XamDataGrid GrdBrowse, string strBrowse)
        {
            if (GrdBrowse == null || GrdBrowse.FieldLayouts.Count == 0) return;
            FieldLayout layout = GrdBrowse.FieldLayouts[0];
            foreach (SummaryDefinition old in layout.SummaryDefinitions.Where(s => s.Key != null && s.Key.StartsWith("SysFunc:")).ToList())
                layout.SummaryDefinitions.Remove(old);
            foreach (string[] entry in BrowseEntries(strBrowse))
            {
                Field field = layout.Fields.FirstOrDefault(f => f.Name == entry[0]);
                if (field == null) continue;
                foreach (string option in entry.Skip(1))
                {
                    SummaryCalculator calculator = null;
                    switch (option.ToUpper())
                    {
                        case "S": calculator = SummaryCalculator.Sum; break;
                        case "AVERAGE": calculator = SummaryCalculator.Average; break;
                        case "MAX": calculator = SummaryCalculator.Maximum; break;
                        case "MIN": calculator = SummaryCalculator.Minimum; break;
                        case "COUNT": calculator = SummaryCalculator.Count; break;
                    }
                    if (calculator == null) continue;
                    layout.SummaryDefinitions.Add(new SummaryDefinition
                    {
                        Key = "SysFunc:" + field.Name + ":" + option.ToUpper(),
                        SourceFieldName = field.Name,
                        Calculator = calculator,
                        StringFormat = field.Tag is string && ((string)field.Tag).StartsWith("{0:") ? (string)field.Tag : "{0:#,##0.##}",
                        StringFormatProvider = Thread.CurrentThread.CurrentCulture
                    });
                }
            }
        }

        public static void CreateSumFieldList(XamDataGrid GrdBrowse, string strBrowse)
        {
            CreateSumFieldList(StartupBase.SysObj, GrdBrowse, strBrowse);
        }

        /// <summary>
        /// The browse string as the grid now shows it: columns in their current order and width,
        /// the other options kept (what Ctrl+Shift+C copies for the settings).
        /// </summary>
        public static string GenerateStringBrowse(XamDataGrid grid, string oldStringBrowse)
        {
            List<string[]> entries = BrowseEntries(oldStringBrowse);
            if (grid == null || grid.FieldLayouts.Count == 0) return oldStringBrowse;
            FieldCollection fields = grid.FieldLayouts[0].Fields;
            var ordered = entries.Select((e, i) => new { e, i, f = fields.FirstOrDefault(x => x.Name == e[0]) })
                .OrderBy(x => x.f == null ? int.MaxValue : x.f.ActualPosition.Column).ThenBy(x => x.i).ToList();
            var result = new List<string>();
            foreach (var item in ordered)
            {
                string[] parts = (string[])item.e.Clone();
                if (item.f != null)
                {
                    string width = Math.Round(item.f.CellWidthResolved).ToString(CultureInfo.InvariantCulture);
                    int at = Array.FindIndex(parts, 1, p => { double d; return double.TryParse(p, NumberStyles.Any, CultureInfo.InvariantCulture, out d); });
                    if (at > 0) parts[at] = width;
                    else parts = new[] { parts[0], width }.Concat(parts.Skip(1)).ToArray();
                }
                result.Add(string.Join(":", parts));
            }
            return string.Join(";", result);
        }

        #region Report data
        private static readonly Dictionary<DataTable, DataTable> unfilteredTables = new Dictionary<DataTable, DataTable>();

        /// <summary>
        /// Puts into the report table only the rows the grid shows after its filter, in the
        /// grid's order; ResetFilter gives the table its rows back.
        /// </summary>
        public static void DSCopyWithFilter(XamDataGrid GrdBrowse, ref DataSet datasetreport, string tablename)
        {
            if (datasetreport == null || !datasetreport.Tables.Contains(tablename)) return;
            ReplaceRows(datasetreport.Tables[tablename], GridRows(GrdBrowse));
        }

        public static void DSCopyWithFilter(XamDataGrid GrdBrowse, ref DataSet datasetreport, int indextable = 0)
        {
            if (datasetreport == null || datasetreport.Tables.Count <= indextable) return;
            ReplaceRows(datasetreport.Tables[indextable], GridRows(GrdBrowse));
        }

        /// <summary>Puts the rows of tablereport (for example all rows a frame shows) into the report table.</summary>
        public static void DSCopyWithFilter(DataTable tablereport, ref DataSet datasetreport, string tablename)
        {
            if (datasetreport == null || tablereport == null || !datasetreport.Tables.Contains(tablename)) return;
            ReplaceRows(datasetreport.Tables[tablename], tablereport.Rows.Cast<DataRow>().ToList());
        }

        public static void DSCopyWithFilter(DataTable tablereport, ref DataSet datasetreport, int indextable = 0)
        {
            if (datasetreport == null || tablereport == null || datasetreport.Tables.Count <= indextable) return;
            ReplaceRows(datasetreport.Tables[indextable], tablereport.Rows.Cast<DataRow>().ToList());
        }

        /// <summary>
        /// Puts every data row of the grid into the report table, in the grid's order and whatever
        /// record filter the user set on the grid; ResetFilter gives the table its rows back.
        /// </summary>
        public static void CopyDataWithoutFilter(this XamDataGrid GrdBrowse, ref DataSet datasetreport, string tablename)
        {
            if (GrdBrowse == null || datasetreport == null || !datasetreport.Tables.Contains(tablename)) return;
            ReplaceRows(datasetreport.Tables[tablename], GrdBrowse.Records.OfType<DataRecord>()
                .Select(r => r.DataItem as DataRowView).Where(v => v != null).Select(v => v.Row).ToList());
        }

        public static void ResetFilter(ref DataSet datasetreport, string tablename)
        {
            if (datasetreport != null && datasetreport.Tables.Contains(tablename)) RestoreRows(datasetreport.Tables[tablename]);
        }

        public static void ResetFilter(ref DataSet datasetreport, int indextable)
        {
            if (datasetreport != null && datasetreport.Tables.Count > indextable) RestoreRows(datasetreport.Tables[indextable]);
        }

        private static List<DataRow> GridRows(XamDataGrid grid)
        {
            if (grid == null) return new List<DataRow>();
            return grid.RecordManager.GetFilteredInDataRecords().Select(r => r.DataItem as DataRowView)
                .Where(v => v != null).Select(v => v.Row).ToList();
        }

        internal static void ReplaceRows(DataTable target, List<DataRow> rows)
        {
            List<object[]> values = rows.Select(r => target.Columns.Cast<DataColumn>()
                .Select(c => r.Table.Columns.Contains(c.ColumnName) ? r[c.ColumnName] : DBNull.Value).ToArray()).ToList();
            if (!unfilteredTables.ContainsKey(target)) unfilteredTables[target] = target.Copy();
            target.Rows.Clear();
            foreach (object[] v in values) target.Rows.Add(v);
            target.AcceptChanges();
        }

        internal static void RestoreRows(DataTable target)
        {
            DataTable saved;
            if (!unfilteredTables.TryGetValue(target, out saved)) return;
            unfilteredTables.Remove(target);
            target.Rows.Clear();
            foreach (DataRow r in saved.Rows) target.ImportRow(r);
            target.AcceptChanges();
        }
        #endregion

        #region Group rows
        /// <summary>Adds the ftag column that marks group rows ("1") of a report table.</summary>
        public static void AddColumnForGroup(DataTable dtData)
        {
            if (dtData != null && !dtData.Columns.Contains("ftag")) dtData.Columns.Add("ftag", typeof(string));
        }

        /// <summary>
        /// Groups the detail rows: rows are sorted by the group columns (GroupPrefix + level for
        /// each level of GroupFields, e.g. "nh_vt" and "2;1" give nh_vt2 then nh_vt1) and by
        /// SortFields, and before each group a row marked ftag "1" is inserted whose description
        /// fields hold the group names (ten_nh, ten_nh2 of dtGroupInfo for loai_nh = level and
        /// ma_nh = value) and whose SumFields hold the group totals. Group rows of an earlier call
        /// are removed first.
        /// </summary>
        public static void InsertListGroup(DataTable dtData, DataTable dtGroupInfo, string GroupPrefix, string GroupFields, string DescriptionFields, string SortFields, string SumFields)
        {
            if (dtData == null) return;
            AddColumnForGroup(dtData);
            string[] levels = (GroupFields ?? "").Split(';').Select(x => x.Trim()).Where(x => x != "" && dtData.Columns.Contains(GroupPrefix + x)).ToArray();
            string[] descriptions = (DescriptionFields ?? "").Split(';').Select(x => x.Trim()).Where(x => dtData.Columns.Contains(x)).ToArray();
            string[] sums = (SumFields ?? "").Split(';').Select(x => x.Trim()).Where(x => x != "" && dtData.Columns.Contains(x)).ToArray();
            string[] sorts = (SortFields ?? "").Split(';').Select(x => x.Trim()).Where(x => x != "" && dtData.Columns.Contains(x)).ToArray();

            List<DataRow> details = dtData.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted && r["ftag"].ToString() != "1").ToList();
            IOrderedEnumerable<DataRow> sorted = details.OrderBy(r => 0);
            foreach (string level in levels) { string c = GroupPrefix + level; sorted = sorted.ThenBy(r => r[c].ToString().Trim(), StringComparer.Ordinal); }
            foreach (string s in sorts) { string c = s; sorted = sorted.ThenBy(r => r[c] is DBNull ? null : r[c], Comparer<object>.Default); }
            List<object[]> rows = sorted.Select(r => r.ItemArray).ToList();

            int ftag = dtData.Columns["ftag"].Ordinal;
            var output = new List<object[]>();
            string[] current = new string[levels.Length];
            for (int i = 0; i < rows.Count; i++)
            {
                int first = -1;
                for (int l = 0; l < levels.Length && first < 0; l++)
                    if (current[l] != rows[i][dtData.Columns[GroupPrefix + levels[l]].Ordinal].ToString().Trim()) first = l;
                for (int l = Math.Max(first, 0); first >= 0 && l < levels.Length; l++)
                {
                    string value = rows[i][dtData.Columns[GroupPrefix + levels[l]].Ordinal].ToString().Trim();
                    current[l] = value;
                    var group = new object[dtData.Columns.Count];
                    for (int c = 0; c < group.Length; c++) group[c] = DBNull.Value;
                    group[ftag] = "1";
                    for (int k = 0; k <= l; k++) group[dtData.Columns[GroupPrefix + levels[k]].Ordinal] = rows[i][dtData.Columns[GroupPrefix + levels[k]].Ordinal];
                    string level = levels[l];
                    DataRow info = dtGroupInfo == null ? null : dtGroupInfo.Rows.Cast<DataRow>().FirstOrDefault(g =>
                        g["loai_nh"].ToString().Trim() == level && g["ma_nh"].ToString().Trim() == value);
                    for (int d = 0; d < descriptions.Length && d < 2; d++)
                        group[dtData.Columns[descriptions[d]].Ordinal] = info == null ? (object)value : info[d == 0 ? "ten_nh" : "ten_nh2"];
                    foreach (string s in sums)
                    {
                        int o = dtData.Columns[s].Ordinal;
                        decimal total = 0;
                        for (int j = i; j < rows.Count && SameGroup(dtData, rows[j], GroupPrefix, levels, current, l); j++)
                            total += Parsedecimal(rows[j][o]);
                        Type type = dtData.Columns[s].DataType;
                        group[o] = type == typeof(string) || type == typeof(object) ? (object)total : Convert.ChangeType(total, type, CultureInfo.InvariantCulture);
                    }
                    output.Add(group);
                }
                output.Add(rows[i]);
            }
            dtData.Rows.Clear();
            foreach (object[] r in output) dtData.Rows.Add(r);
            dtData.AcceptChanges();
        }
        private static bool SameGroup(DataTable dt, object[] row, string prefix, string[] levels, string[] current, int upTo)
        {
            for (int k = 0; k <= upTo; k++)
                if (row[dt.Columns[prefix + levels[k]].Ordinal].ToString().Trim() != current[k]) return false;
            return true;
        }
        #endregion

        #region Grids
        /// <summary>Sets the tag column (the selection box) of every row the grid shows.</summary>
        public static void DataGridSetAllValueColumn(XamDataGrid grid, bool value)
        {
            if (grid == null) return;
            foreach (DataRow row in GridRows(grid))
                if (row.Table.Columns.Contains("tag")) row["tag"] = value;
        }

        /// <summary>
        /// Adds a total line: label[0] names the caption column ("vietnamese;english" names),
        /// label[1] its text ("vietnamese;english"), and each sum entry "column;OPTION" sums the
        /// column in the number format of that option (M_IP_TIEN...).
        /// </summary>
        public static void oBrowseAddSummary(XamDataGrid grid, string[] label, string[] sums)
        {
            if (grid == null || grid.FieldLayouts.Count == 0) return;
            FieldLayout layout = grid.FieldLayouts[0];
            int lan = StartupBase.M_LAN == "V" ? 0 : 1;
            if (label != null && label.Length > 1)
            {
                string[] names = label[0].Split(';');
                string[] texts = label[1].Split(';');
                string name = names[Math.Min(lan, names.Length - 1)].Trim();
                string text = texts[Math.Min(lan, texts.Length - 1)];
                if (layout.Fields.Any(f => f.Name == name))
                    layout.SummaryDefinitions.Add(new SummaryDefinition { SourceFieldName = name, Calculator = new ValueSummaryCalculator { Value = text }, StringFormat = "{0}" });
            }
            foreach (string entry in sums ?? new string[0])
            {
                string[] p = entry.Split(';');
                string name = p[0].Trim();
                if (!layout.Fields.Any(f => f.Name == name)) continue;
                string format = p.Length > 1 && p[1].Trim() != "" ? (string)Sys.Option[p[1].Trim()] : "#,##0";
                layout.SummaryDefinitions.Add(new SummaryDefinition
                {
                    SourceFieldName = name,
                    Calculator = SummaryCalculator.Sum,
                    StringFormat = "{0:" + format + "}",
                    StringFormatProvider = Thread.CurrentThread.CurrentCulture
                });
            }
        }

        public static void oBrowseAddSummary(FormBrowse browse, string[] label, string[] sums)
        {
            oBrowseAddSummary(browse.DataGrid, label, sums);
        }

        /// <summary>
        /// Renames the code of the frame's active row (frmChangeListId) and reloads the frame on
        /// the renamed row. TitleAndName: window title, then the name column shown beside the codes.
        /// </summary>
        public static void ChangeListID(SysObject SysObj, string ListId, LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse, string SqlTableKey, params string[] TitleAndName)
        {
            DataRecord record = oBrowse.ActiveRecord;
            if (record == null) return;
            DataRow row = (record.DataItem as DataRowView).Row;
            string oldValue = row[SqlTableKey].ToString().Trim();
            string[] title = TitleAndName ?? new string[0];
            if (title.Length > 1 && row.Table.Columns.Contains(title[1])) title = new[] { title[0], row[title[1]].ToString() };
            var frm = new frmChangeListId(SysObj, ListId, oldValue, title) { oBrowse = oBrowse, oldRow = row };
            frm.txtOldValue.Text = oldValue;
            LoadIcon(frm);
            frm.ShowDialog();
        }

        /// <summary>
        /// Lists the codes of the catalogue (listInfo.table_name) that hold characters the system
        /// forbids, as found by dbo.GetDM_CHR_ERR.
        /// </summary>
        public static void ShowFrmChrErr(DataRow listInfo, Window owner)
        {
            string table = listInfo["table_name"].ToString().Trim();
            DataSet ds = JalroTra.Sql.ExcuteReader(new SqlCommand("EXEC dbo.GetDM_CHR_ERR"));
            var list = new DataTable();
            list.Columns.Add("code", typeof(string));
            list.Columns.Add("value", typeof(string));
            foreach (DataTable t in ds.Tables)
            {
                if (t.Rows.Count == 0 || !t.Columns.Contains("table_name") || t.Rows[0]["table_name"].ToString().Trim() != table) continue;
                for (int i = 3; i + 1 < t.Columns.Count; i += 2)
                    foreach (DataRow r in t.Rows)
                        if (r[i + 1].ToString() != "")
                            list.Rows.Add(r[3].ToString(), t.Columns[i].ColumnName + " [" + r[i].ToString().Trim() + "] [" + r[i + 1] + "]");
            }
            bool vie = StartupBase.M_LAN == "V";
            var browse = new FormBrowse(StartupBase.SysObj, list.DefaultView, vie ? "code:120:H=Mã;value:400:H=Ký tự đặc biệt" : "code:120:H=Code;value:400:H=Special characters");
            browse.frmBrw.Title = Cat_Dau(vie ? "Mã chứa ký tự đặc biệt" : "Codes with special characters");
            if (owner != null) browse.frmBrw.Owner = owner;
            browse.ShowDialog();
        }

        /// <summary>
        /// Lets the user tick units (dmdvcs) in a list, starting from the comma-separated codes
        /// given; returns the ticked codes joined by commas, or the codes given when the list is
        /// closed without a choice.
        /// </summary>
        public static string GetUnits(string ma_dvcs)
        {
            DataTable units = StartupBase.SysObj.ExcuteReader(new SqlCommand("SELECT CAST(0 AS bit) AS tag, ma_dvcs, ten_dvcs, ten_dvcs2 FROM dmdvcs ORDER BY ma_dvcs")).Tables[0];
            string[] chosen = (ma_dvcs ?? "").Split(',').Select(x => x.Trim()).ToArray();
            foreach (DataRow r in units.Rows) r["tag"] = chosen.Contains(r["ma_dvcs"].ToString().Trim());
            bool vie = StartupBase.M_LAN == "V";
            var browse = new FormBrowse(StartupBase.SysObj, units.DefaultView, vie ? "tag:40:E:H= ;ma_dvcs:100:H=Mã đơn vị;ten_dvcs:300:H=Tên đơn vị" : "tag:40:E:H= ;ma_dvcs:100:H=Unit code;ten_dvcs2:300:H=Unit name");
            browse.frmBrw.Title = Cat_Dau(vie ? "Danh sách đơn vị" : "Units");
            browse.ShowDialog();
            string[] ticked = units.Rows.Cast<DataRow>().Where(r => r["tag"] is bool && (bool)r["tag"]).Select(r => r["ma_dvcs"].ToString().Trim()).ToArray();
            return ticked.Length == 0 ? ma_dvcs : string.Join(",", ticked);
        }
        #endregion
    }
}
