using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

namespace JalroTra
{
    /// <summary>
    /// Grid cells arranged for the clipboard (the v5 twin of DalnoLio.CellMatrix). Create builds it
    /// from the selected cells for copying; PasteIn builds it from the clipboard text, anchored at
    /// the active cell, for pasting through Form's paste hooks.
    /// </summary>
    public sealed class CellMatrix : IEnumerable<RowMatrix>
    {
        public static CultureInfo enusCulture = new CultureInfo("en-US");

        private readonly Dictionary<int, RowMatrix> Rows = new Dictionary<int, RowMatrix>();
        internal List<ColumnMatrix> Columns = new List<ColumnMatrix>();
        private readonly List<Field> Fields = new List<Field>();
        internal CodeErrorList Errlist;

        private CellMatrix()
        {
        }

        public BasicGridView DataGrid { get; set; }

        /// <summary>
        /// Number of clipboard lines (a paste may run past the last record).
        /// </summary>
        public int RecordCount { get; private set; }
        internal int RowCount { get { return Rows.Count; } }
        public int ColumnCount { get { return Columns.Count; } }

        /// <summary>
        /// Whether codes were rejected (AddErrorCode) on a matrix built by PasteIn.
        /// </summary>
        public bool HasError { get { return Errlist != null && Errlist.HasError; } }

        internal static CellMatrix Create(BasicGridView grd)
        {
            CellMatrix ret = new CellMatrix();
            ret.DataGrid = grd;
            foreach (Cell cell in grd.SelectedItems.Cells)
            {
                ret.Add(cell);
                if (!ret.Fields.Contains(cell.Field)) ret.Fields.Add(cell.Field);
            }
            return ret;
        }

        /// <summary>
        /// Rows in ascending record index, whatever order the cells were selected in.
        /// </summary>
        public IEnumerator<RowMatrix> GetEnumerator()
        {
            foreach (var row in Rows.OrderBy(x => x.Key)) yield return row.Value;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Empty cells are not stored; CopyOut writes them as empty strings.
        /// </summary>
        private void Add(Cell cell)
        {
            if (cell == null || cell.Value == null || cell.Value == DBNull.Value) return;
            int line = cell.Record.Index;
            RowMatrix row;
            if (Rows.TryGetValue(line, out row)) row.Add(cell);
            else Rows.Add(line, new RowMatrix(cell));
        }

        public void AddErrorCode(string columnname, string value)
        {
            if (string.IsNullOrEmpty(value) || Errlist == null) return;
            Errlist.AddErrorCode(columnname, value);
        }

        public void AddErrorCode(string columnname, string[] values)
        {
            if (values == null || values.Length == 0 || Errlist == null) return;
            Errlist.AddErrorCode(columnname, values);
        }

        /// <summary>
        /// Numbers with en-US rules (decimal point '.'), dates as dd/MM/yyyy.
        /// </summary>
        private static string ToString(Type datatype, object value)
        {
            if (value == null || value == DBNull.Value) return "";
            switch (Type.GetTypeCode(datatype))
            {
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                    return Sys.Data.ToInt(value).ToString(enusCulture);
                case TypeCode.Single:
                case TypeCode.Double:
                    return Sys.Data.TryToDec(value).ToString(enusCulture);
                case TypeCode.Decimal:
                    return Sys.Data.ToDec(value).ToString(enusCulture);
                case TypeCode.DateTime:
                    return Sys.Data.ToDate(value).ToString("dd/MM/yyyy");
            }
            return value.ToString();
        }

        /// <summary>
        /// Empty text becomes DBNull, so pasting an empty cell clears it. Text shorter than 8
        /// characters or not a date gives DBNull for a date column.
        /// </summary>
        private static object FromString(Type datatype, string value)
        {
            if (string.IsNullOrEmpty(value)) return DBNull.Value;
            switch (Type.GetTypeCode(datatype))
            {
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                    return Sys.Data.ToInt(value);
                case TypeCode.Single:
                case TypeCode.Double:
                    return (double)Sys.Data.TryToDec(value);
                case TypeCode.Decimal:
                    return Sys.Data.TryToDec(value);
                case TypeCode.DateTime:
                    string d = value.Trim();
                    if (d.Length < 8) return DBNull.Value;
                    DateTime dt;
                    if (DateTime.TryParse(d.Replace('/', '-'), out dt)) return dt;
                    return DBNull.Value;
            }
            return value;
        }

        /// <summary>
        /// Puts the selection on the clipboard: one line per record joined by "\n", the values of
        /// the selected fields in field order separated by tabs. Off when M_COPY_PASTE is "0".
        /// </summary>
        public void CopyOut()
        {
            if (Rows.Count == 0 || Fields.Count == 0) return;
            if (Sys.Var.M_COPY_PASTE == "0") return;
            DataView dataview = DataGrid.DataSource as DataView;
            if (dataview == null) return;
            DataTable originTable = dataview.Table;
            var sortedFields = Fields.OrderBy(x => x.Index).ToList();

            List<string> lines = new List<string>();
            foreach (RowMatrix r in this)
            {
                List<string> items = new List<string>();
                foreach (Field field in sortedFields)
                {
                    Cell cell = r.FirstOrDefault(x => x.Field.Name == field.Name);
                    if (cell == null || cell.Value == null || cell.Value == DBNull.Value)
                    {
                        items.Add("");
                        continue;
                    }
                    DataColumn col = originTable.Columns[field.Name];
                    items.Add(col == null ? cell.Value.ToString() : ToString(col.DataType, cell.Value));
                }
                lines.Add(string.Join("\t", items));
            }

            try
            {
                Clipboard.SetText(string.Join("\n", lines), TextDataFormat.UnicodeText);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The pasted values of a column, or null when no column has this name.
        /// </summary>
        public object[] GetColumnValues(string name)
        {
            ColumnMatrix column = Columns.FirstOrDefault(x => x.FieldName == name);
            if (column == null) return null;
            return column.Select(x => x.Value).ToArray();
        }

        /// <summary>
        /// The pasted codes of a column, trimmed, blanks dropped; empty for an unknown column.
        /// </summary>
        public string[] GetCodeValues(string colname)
        {
            ColumnMatrix column = Columns.FirstOrDefault(x => x.FieldName == colname);
            if (column == null) return new string[0];
            return column.Select(x => string.Format("{0}", x.Value).Trim()).Where(a => a != "").ToArray();
        }

        /// <summary>
        /// Reads the clipboard table into a matrix anchored at the active cell, without writing to
        /// the grid: clipboard column i goes to the i-th visible field from the active one, each
        /// text converted to its column's type; values for lookup-box columns are trimmed and
        /// upper-cased. Null when M_COPY_PASTE is not "2", there is no active cell, the source is
        /// not a DataView, the clipboard holds a single value, or on any error.
        /// </summary>
        public static CellMatrix PasteIn(BasicGridView grd)
        {
            try
            {
                if (grd.ActiveCell == null) return null;
                if (Sys.Var.M_COPY_PASTE != "2") return null;
                DataView dataview = grd.DataSource as DataView;
                if (dataview == null) return null;

                string strClipboard = Clipboard.GetText(TextDataFormat.UnicodeText);
                strClipboard = strClipboard.Replace("\r\n", "\n").Trim('\n').TrimEnd('\t');
                string[][] matrix = strClipboard.Split('\n').Select(x => x.Split('\t')).ToArray();
                if (matrix.Length == 0) return null;
                if (matrix.Length == 1 && matrix[0].Length <= 1) return null;

                DataTable table = dataview.Table;
                CellMatrix ret = new CellMatrix();
                ret.DataGrid = grd;
                ret.RecordCount = matrix.Length;
                ret.Errlist = new CodeErrorList(grd);

                DataRecord record = grd.ActiveCell.Record;
                Field[] fields = GetFields(grd, matrix[0].Length);

                for (int ir = 0; ir < matrix.Length; ir++)
                {
                    string[] rowvalues = matrix[ir];
                    for (int icol = 0; icol < fields.Length && icol < rowvalues.Length; icol++)
                    {
                        Field field = fields[icol];
                        DataColumn dc = table.Columns[field.Name];
                        if (dc == null) continue;
                        ColumnMatrix column = ret.Columns.FirstOrDefault(x => x.FieldName == field.Name);
                        if (column == null)
                        {
                            column = new ColumnMatrix(field.Name, field);
                            ret.Columns.Add(column);
                        }
                        column.Add(ir, FromString(dc.DataType, rowvalues[icol]));
                    }
                }

                foreach (ColumnMatrix column in ret.Columns)
                {
                    CellValuePresenter presenter = CellValuePresenter.FromCell(record.Cells[column.Field]);
                    if (presenter == null || !(presenter.Editor is ControlHostEditor)) continue;
                    foreach (DataPastedValue item in column) item.Value = item.Value.ToString().Trim().ToUpper();
                }
                return ret;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Up to count fields of the first layout: the active field, then the following fields
        /// that are visible and not of zero width.
        /// </summary>
        private static Field[] GetFields(BasicGridView grd, int count)
        {
            if (count <= 0 || grd.ActiveCell == null) return new Field[0];
            FieldCollection all = grd.FieldLayouts[0].Fields;
            List<Field> fields = new List<Field>();
            fields.Add(grd.ActiveCell.Field);
            for (int icol = grd.ActiveCell.Field.Index + 1; icol < all.Count && fields.Count < count; icol++)
            {
                Field f = all[icol];
                if (f.Visibility != Visibility.Visible) continue;
                if (f.Width.HasValue && f.Width.Value.Value == 0) continue;
                fields.Add(f);
            }
            return fields.ToArray();
        }
    }

    /// <summary>
    /// The stored cells of one record, in the order they were added.
    /// </summary>
    public sealed class RowMatrix : IEnumerable<Cell>
    {
        private readonly List<Cell> cells = new List<Cell>();

        internal RowMatrix(Cell cell)
        {
            cells.Add(cell);
        }

        internal void Add(Cell cell)
        {
            cells.Add(cell);
        }

        public IEnumerator<Cell> GetEnumerator()
        {
            return cells.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The pasted values of one field, one per clipboard line, in paste order.
    /// </summary>
    internal sealed class ColumnMatrix : IEnumerable<DataPastedValue>
    {
        private readonly List<DataPastedValue> items = new List<DataPastedValue>();

        public ColumnMatrix(string fieldname, Field field)
        {
            FieldName = fieldname;
            Field = field;
        }

        public string FieldName { get; private set; }
        public Field Field { get; private set; }

        public void Add(int line, object value)
        {
            items.Add(new DataPastedValue(Field, line, value));
        }

        public IEnumerator<DataPastedValue> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The codes a window rejected during a paste, by column in the order first reported.
    /// </summary>
    internal sealed class CodeErrorList
    {
        private sealed class ErrorCode
        {
            public readonly string ColumnName;
            public readonly List<string> Codes = new List<string>();

            public ErrorCode(string colname)
            {
                ColumnName = colname;
            }
        }

        private readonly List<ErrorCode> ErrCodelist = new List<ErrorCode>();

        public CodeErrorList(BasicGridView grd)
        {
            DataGrid = grd;
        }

        public BasicGridView DataGrid { get; private set; }

        public bool HasError { get { return ErrCodelist.Count > 0; } }

        private ErrorCode Get(string columnname)
        {
            ErrorCode err = ErrCodelist.FirstOrDefault(x => x.ColumnName == columnname);
            if (err == null)
            {
                err = new ErrorCode(columnname);
                ErrCodelist.Add(err);
            }
            return err;
        }

        public void AddErrorCode(string columnname, string value)
        {
            Get(columnname).Codes.Add(value);
        }

        public void AddErrorCode(string columnname, string[] values)
        {
            Get(columnname).Codes.AddRange(values);
        }

        /// <summary>
        /// One line per column, "Label: A,B" with each code once; the label is the field's in the
        /// first layout (the column name when there is no such field).
        /// </summary>
        internal string[] GetErrorCode()
        {
            return ErrCodelist.Select(x =>
            {
                Field f = DataGrid == null || DataGrid.FieldLayouts.Count == 0 ? null : DataGrid.FieldLayouts[0].Fields.FirstOrDefault(y => y.Name == x.ColumnName);
                object label = f == null || f.Label == null ? x.ColumnName : f.Label;
                return string.Format("{0}: {1}", label, string.Join(",", x.Codes.Distinct().ToArray()));
            }).ToArray();
        }

        internal void Merge(CodeErrorList other)
        {
            if (other == null) return;
            foreach (ErrorCode err in other.ErrCodelist)
                AddErrorCode(err.ColumnName, err.Codes.ToArray());
        }
    }
}
