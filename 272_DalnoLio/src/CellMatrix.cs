/*
 * Turns grid cells into clipboard text and clipboard text into typed values for the grid. Create
 * groups the selected cells by record index into RowMatrix rows, and CopyOut writes them as
 * tab-separated lines. PasteIn works the other way: it splits the clipboard into a matrix and maps
 * its columns onto visible fields, starting at the active cell and moving right. It converts each
 * string with FromString and stores the results in ColumnMatrix objects, which callers read
 * through GetColumnValues and GetCodeValues. Only PasteIn creates the error list that AddErrorCode
 * and HasError use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using DalnoLio.ControlLib;
using Infragistics.Windows.Editors.Events;

namespace DalnoLio
{
    public sealed class CellMatrix : IEnumerable<RowMatrix>
    {
        /// <summary>
        /// Fixed culture, so numeric text always uses '.' as the decimal separator whatever the
        /// user's locale is.
        /// </summary>
        public static CultureInfo enusCulture = new CultureInfo("en-US");

        /// <summary>
        /// Keyed by record index, so enumeration can follow grid row order rather than the order in
        /// which cells were selected.
        /// </summary>
        private Dictionary<int, RowMatrix> Rows = new Dictionary<int, RowMatrix>();
        /// <summary>
        /// Filled only by PasteIn, with one entry per target field, in the order the fields are
        /// first reached.
        /// </summary>
        internal List<ColumnMatrix> Columns = new List<ColumnMatrix>();
        /// <summary>
        /// Distinct fields of the selected cells in first-seen order; CopyOut reorders them by
        /// Field.Index.
        /// </summary>
        private List<Field> Fields = new List<Field>();
        /// <summary>
        /// Set only by PasteIn; Create leaves it null.
        /// </summary>
        internal CodeErrorList Errlist = null;    //Code Error List


        private CellMatrix()
        {
        }

        public BasicGridView DataGrid { get; set; }
        public int RecordCount { get; private set; }
        internal int RowCount { get { return Rows.Count; } }
        public int ColumnCount { get { return Columns.Count; } }
        public bool HasError { get { return Errlist.HasError; } }


        /// <summary>
        /// A field is recorded even when Add skips all its cells as empty, so such a column still
        /// produces empty entries in every line that CopyOut writes.
        /// </summary>
        internal static CellMatrix Create(BasicGridView grd)
        {

            CellMatrix ret = new CellMatrix();
            ret.DataGrid = grd;
            var cells = grd.SelectedItems.Cells;

            foreach (Cell cell in cells)
            {
                ret.Add(cell);
                if (!ret.Fields.Contains(cell.Field)) ret.Fields.Add(cell.Field);
            }

            return ret;
        }

        public IEnumerator<RowMatrix> GetEnumerator()
        {
            // Sorting by record index means selecting rows 5 and then 2 still yields row 2 first.
            var sorted = from x in Rows orderby x.Key select x;

            foreach (var row in sorted) yield return row.Value;

        }


        private void Add(Cell cell)
        {
            // Empty cells are not stored, so a record whose selected cells are all empty gets no
            // RowMatrix and is left out of the copied text entirely.
            if (cell == null || cell.Value == null || cell.Value == DBNull.Value) return;

            int line = cell.Record.Index;
            string name = cell.Field.Name;

            // On a miss, FirstOrDefault returns a default pair whose Value is null, which selects
            // the branch that creates the row.
            var row = Rows.FirstOrDefault(x => x.Key == line);
            if (row.Value != null)
                row.Value.Add(cell);
            else
                Rows.Add(line, new RowMatrix(cell));
        }


        public void AddErrorCode(string columnname, string value)
        {
            // A null or empty code is dropped before it reaches the error list.
            if (string.IsNullOrEmpty(value)) return;
            Errlist.AddErrorCode(columnname, value);
        }


        public void AddErrorCode(string columnname, string[] values)
        {
            if (values == null || values.Length == 0) return;
            Errlist.AddErrorCode(columnname, values);
        }


        IEnumerator IEnumerable.GetEnumerator()
        {
            var sorted = from x in Rows orderby x.Key select x;

            foreach (var row in sorted) yield return row.Value;
        }



        /// <summary>
        /// Formats a cell value for the clipboard according to the DataTable column type; any type
        /// not listed falls back to value.ToString().
        /// </summary>
        private static string ToString(string colname, Type datatype, object value)
        {
            if (value == null || value == DBNull.Value) return "";
            TypeCode code = Type.GetTypeCode(datatype);
            switch (code)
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
                    // No culture is passed, so the '/' in the pattern is replaced by the current
                    // culture's date separator.
                    return Sys.Data.ToDate(value).ToString("dd/MM/yyyy");
            }
            return value.ToString();
        }

        /// <summary>
        /// Converts pasted text back to the column's type; empty text becomes DBNull. Single and
        /// Double columns both receive a double that is converted from a decimal.
        /// </summary>
        private static object FromString(string colname, Type datatype, string value)
        {
            if (string.IsNullOrEmpty(value)) return DBNull.Value;
            TypeCode code = Type.GetTypeCode(datatype);
            switch (code)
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
                    try
                    {
                        string d = value.Trim();
                        // Short strings are rejected before parsing: "1/2/24" (6 characters) gives
                        // DBNull, while "01/02/2024" is parsed.
                        if (d.Length < 8) return DBNull.Value;
                        // After the slashes become dashes, DateTime.TryParse reads the string with
                        // the current culture, so that culture's day/month order decides how
                        // "01-02-2024" is read.
                        d = d.Replace('/', '-');
                        DateTime dt;
                        if (DateTime.TryParse(d, out dt)) return dt;
                    }
                    catch (System.Exception)
                    {
                    }
                    return DBNull.Value;
            }
            // Strings and any other types keep the pasted text unchanged.
            return value.ToString();
        }





        /// <summary>
        /// Builds one line per row in record order, with cells in field-index order joined by tabs
        /// and lines joined by "\n". For example, with fields A and B, rows ("x", empty) and ("y",
        /// "z") produce "x\t\ny\tz".
        /// </summary>
        public void CopyOut()
        {



            if (Rows.Count == 0 || Fields.Count == 0) return;

			// A copy setting of "0" turns copying off.
			if (Sys.Var.M_COPY_PASTE == "0") return;


			



            DataTable table = new DataTable("data");
            var sortedFields = from x in Fields orderby x.Index select x;
            // Each column's DataType is looked up by field name in the table behind the grid's
            // DataView.
            DataView dataview = DataGrid.DataSource as DataView;
            DataTable originTable = dataview.Table;

            List<string> Lines = new List<string>();
            foreach (RowMatrix r in this)
            {
                List<string> items = new List<string>();
                foreach (Field field in sortedFields)
                {
                    var cell = r.FirstOrDefault(x => x.Field.Name == field.Name);
                    if (cell == null || cell.Value == null || cell.Value == DBNull.Value)
                    {
                        items.Add("");
                        continue;
                    }

                    DataColumn col = originTable.Columns[cell.Field.Name];
                    items.Add(ToString(col.ColumnName, col.DataType, cell.Value));
                }
                Lines.Add(string.Join("\t", items));
            }

            // Clipboard.SetText can throw while another process holds the clipboard. The exception
            // is caught, so the clipboard is left as it was and nothing is reported.
            try
            {
                Clipboard.SetText(string.Join("\n", Lines), TextDataFormat.UnicodeText);
            }
            catch (Exception ex)
            {

            }
        }




        /// <summary>
        /// Returns null when no pasted column has this name; otherwise returns the values in
        /// pasted-row order.
        /// </summary>
        public object[] GetColumnValues(string name)
        {
            ColumnMatrix colum = Columns.FirstOrDefault(x => x.FieldName == name);
            if (colum == null) return null;
            return (from x in colum select x.Value).ToArray();
        }






        public string[] GetCodeValues(string colname)
        {
            ColumnMatrix column = Columns.FirstOrDefault(x => x.FieldName == colname);
            if (column == null) return new string[0];
            // string.Format turns null into "", and the values are trimmed and blanks dropped: "
            // A1", null and "" give ["A1"].
            return (from x in column select string.Format("{0}", x.Value).Trim()).Where(a => a != "").ToArray();
        }
        
        
        
        
        

        /// <summary>
        /// Returns null unless there is an active cell, the paste setting is "2" and the grid is
        /// bound to a DataView. Any exception during the paste also ends in null.
        /// </summary>
        public static CellMatrix PasteIn(BasicGridView grd)
        {
            try
            {


               
                if (grd.ActiveCell == null) return null;

				if (Sys.Var.M_COPY_PASTE != "2") return null;
				
				if(!(grd.DataSource is DataView))
				{
					return null;
				}

                string strClipboard = Clipboard.GetText(TextDataFormat.UnicodeText);
                // Line endings are normalised, outer newlines and trailing tabs trimmed, so a trailing
                // newline does not add an empty row.
                strClipboard = strClipboard.Replace("\r\n", "\n");
                strClipboard = strClipboard.Trim('\n').TrimEnd('\t');
                // Example: "a\tb\r\nc\td\r\n" becomes "a\tb\nc\td", which gives a 2x2 matrix.
                string[] lines = strClipboard.Split('\n');
                string[][] matrix = (from x in lines select x.Split('\t')).ToArray();
                if (matrix.Length == 0) return null;
                // A lone value with no tab, such as "abc", returns null, so at least two cells are
                // needed.
                if (matrix.Length == 1 && matrix[0].Length <= 1) return null;

                // 매트릭스 클래스 생성하기
                DataView dataview = grd.DataSource as DataView;
                DataTable table = dataview.Table;
                CellMatrix ret = new CellMatrix();
                ret.DataGrid = grd;
                // RecordCount is the number of clipboard lines, not the number of grid records
                // affected.
                ret.RecordCount = matrix.Length;
                ret.Errlist = new CodeErrorList(grd);     // CodeError List 생성

                // The paste is anchored at the active record, whose cells also decide the editor
                // type of each column.
                DataRecord record = grd.ActiveCell.Record;
                int line = record.Index;

                // The number of target fields comes from the first line's width. A longer later
                // line is cut off by the loop bound, and a shorter one fills only its leading
                // columns.
                Field[] fields = GetFields(grd, matrix[0].Length);

                for (int ir = 0; ir < matrix.Length; ir++)
                {
                    int currow = line + ir;
                    string[] rowvalues = matrix[ir];
                    for (int icol = 0; icol < fields.Length && icol < rowvalues.Length; icol++)
                    {
                        Field field = fields[icol];
                        string colname = field.Name;
                        ColumnMatrix colum = ret.Columns.FirstOrDefault(x => x.FieldName == colname);
                        if (colum == null)
                        {
                            colum = new ColumnMatrix(colname, field);
                            colum.VerifyColumnType(record);
                            ret.Columns.Add(colum);
                        }


                        string str = rowvalues[icol];
                        object value = FromString(colname, table.Columns[colname].DataType, str); // str값을 DB타입에 맞게 값을 바꿔줌

                        // The row stored is the offset ir from the active record (0 for the first
                        // pasted line), not the grid record index.
                        colum.Add(ir, value);
                    }
                }


                // For columns edited by a ControlHostEditor on the active record, every value
                // becomes trimmed uppercase text: " ab1 " gives "AB1", and DBNull becomes "".
                foreach (ColumnMatrix colum in ret.Columns)
                {

                    Cell cell = record.Cells[colum.Field];
                    CellValuePresenter preseneter = CellValuePresenter.FromCell(cell);
                    if (preseneter == null) continue;
                    if (preseneter.Editor == null) continue;
                    if (!(preseneter.Editor is ControlHostEditor)) continue;
                    foreach (var item in colum) item.Value = item.Value.ToString().Trim().ToUpper();
                }

                return ret;
            }
            catch (Exception ex)
            {
            }
           return null;
        }
        
        
      
        /// <summary>
        /// Starts with the active cell's field, then walks right through FieldLayouts[0], skipping
        /// hidden and zero-width fields. For example, with the active cell at index 2, count 3 and
        /// field 3 hidden, the result is fields 2, 4 and 5. Fewer than count are returned if the
        /// layout runs out.
        /// </summary>
        private static Field[] GetFields(BasicGridView grd, int count)
        {


            if (count <= 0 || grd.ActiveCell == null) return new Field[0];
            int totfields = grd.FieldLayouts[0].Fields.Count;

            List<Field> fields = new List<Field>();
            fields.Add(grd.ActiveCell.Field);

            int icurcol = grd.ActiveCell.Field.Index;

            for (int icol = icurcol + 1; icol < totfields && fields.Count < count; icol++)
            {
                Field f = grd.FieldLayouts[0].Fields[icol];
                if (f.Visibility != Visibility.Visible) continue;
                if (f.Width.HasValue && f.Width.Value.Value == 0) continue;
                fields.Add(f);
            }

            return fields.ToArray();
        }


        internal static void EscapeActiceCell(BasicGridView grd)
        {
            if (grd.ActiveCell == null) return;
            Cell cell = grd.ActiveCell;
            CellValuePresenter preseneter = CellValuePresenter.FromCell(cell);
            if (preseneter == null || preseneter.Editor == null) return;
            // Resets the autocomplete control's state to the cell's current value so that leaving
            // edit mode does not register a change.
            if (preseneter.Editor is ControlHostEditor)
            {
                AutoCompleteTextBox textbox = ControlFunction.GetAutoCompleteControl(preseneter.Editor as ControlHostEditor);
                textbox.OldValue = cell.Value.ToString();
                textbox.IsShowGrid = false;
                textbox.IsDataChanged = false;
            }
            // Queued at Background priority, so the discard runs after the dispatcher's pending
            // work rather than inside the current call.
            grd.Dispatcher.BeginInvoke(new Action(() => {
                grd.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndDiscardChanges);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
    }
}
