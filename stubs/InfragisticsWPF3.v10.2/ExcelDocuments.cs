// Stand-in for the Infragistics WPF 10.2 core assembly, written for this project because the library is not available here.
// Copy of Excel.cs for the namespace Infragistics.Documents.Excel (the project uses both namespaces, which hold the same
// types). Keep the two files in step; only the namespace and the Color alias differ: this namespace's colours are WPF
// colours (System.Windows.Media.Color), as its callers assign Colors.LightGray and the like.
// Workbooks, sheets, rows, cells and formats are held in memory; reading and writing .xls/.xlsx files is not part
// of the stand-in, so Workbook.Load and Workbook.Save throw NotSupportedException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Color = System.Windows.Media.Color;
using System.IO;
using System.Text;

namespace Infragistics.Documents.Excel
{
    public enum WorkbookFormat { Excel97To2003, Excel2007 }
    public enum ExcelDefaultableBoolean { Default, True, False }
    public enum HorizontalCellAlignment { Default, General, Left, Center, Right, Fill, Justify }
    public enum VerticalCellAlignment { Default, Top, Center, Bottom, Justify }
    public enum FillPatternStyle { Default, None, Solid }
    public enum CellBorderLineStyle { Default, None, Thin, Medium, Thick }
    public enum FontUnderlineStyle { Default, None, Single, Double }

    public class Workbook
    {
        private readonly WorksheetCollection worksheets;
        private readonly WorkbookWindowOptions windowOptions = new WorkbookWindowOptions();

        public Workbook() : this(WorkbookFormat.Excel97To2003) { }

        public Workbook(WorkbookFormat format)
        {
            CurrentFormat = format;
            worksheets = new WorksheetCollection(this);
        }

        public WorkbookFormat CurrentFormat { get; private set; }
        public WorksheetCollection Worksheets { get { return worksheets; } }
        public WorkbookWindowOptions WindowOptions { get { return windowOptions; } }

        public static Workbook Load(string fileName) { throw NoFileIO(); }
        public static Workbook Load(Stream stream) { throw NoFileIO(); }
        public static Workbook Load(string fileName, object loadOptions) { throw NoFileIO(); }
        public void Save(string fileName) { throw NoFileIO(); }
        public void Save(Stream stream) { throw NoFileIO(); }
        public void Save(string fileName, object saveOptions) { throw NoFileIO(); }

        private static Exception NoFileIO()
        {
            return new NotSupportedException("Excel file I/O is not part of the Infragistics stand-in: workbooks exist only in memory.");
        }
    }

    public class WorkbookWindowOptions
    {
        public Worksheet SelectedWorksheet { get; set; }
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        private readonly Workbook workbook;
        private readonly List<Worksheet> items = new List<Worksheet>();

        internal WorksheetCollection(Workbook workbook) { this.workbook = workbook; }

        public int Count { get { return items.Count; } }
        public Worksheet this[int index] { get { return items[index]; } }

        // The sheet of that name, compared without case.
        public Worksheet this[string name]
        {
            get
            {
                foreach (Worksheet w in items)
                    if (string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase)) return w;
                throw new KeyNotFoundException("No worksheet named '" + name + "'.");
            }
        }

        // Sheet names are unique, compared without case.
        public Worksheet Add(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            if (Exists(name)) throw new ArgumentException("A worksheet named '" + name + "' already exists.", "name");
            Worksheet sheet = new Worksheet(workbook, name);
            items.Add(sheet);
            return sheet;
        }

        public bool Exists(string name)
        {
            foreach (Worksheet w in items)
                if (string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        public IEnumerator<Worksheet> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public class Worksheet
    {
        private readonly WorksheetRowCollection rows;
        private readonly WorksheetColumnCollection columns = new WorksheetColumnCollection();
        private readonly WorksheetDisplayOptions displayOptions = new WorksheetDisplayOptions();
        private readonly WorksheetShapeCollection shapes = new WorksheetShapeCollection();
        private readonly WorksheetMergedCellsRegionCollection mergedCellsRegions;

        internal Worksheet(Workbook workbook, string name)
        {
            Workbook = workbook;
            Name = name;
            rows = new WorksheetRowCollection(this);
            mergedCellsRegions = new WorksheetMergedCellsRegionCollection(this);
        }

        public Workbook Workbook { get; private set; }
        public string Name { get; set; }
        public WorksheetRowCollection Rows { get { return rows; } }
        public WorksheetColumnCollection Columns { get { return columns; } }
        public WorksheetDisplayOptions DisplayOptions { get { return displayOptions; } }
        public WorksheetShapeCollection Shapes { get { return shapes; } }
        public WorksheetMergedCellsRegionCollection MergedCellsRegions { get { return mergedCellsRegions; } }

        // Cell from an A1-style reference such as "C12" or "$C$12".
        public WorksheetCell GetCell(string address)
        {
            if (string.IsNullOrEmpty(address)) throw new ArgumentNullException("address");
            string a = address.Replace("$", "").Trim().ToUpperInvariant();
            int i = 0, col = 0;
            while (i < a.Length && a[i] >= 'A' && a[i] <= 'Z') { col = col * 26 + (a[i] - 'A' + 1); i++; }
            int row;
            if (col == 0 || i == a.Length || !int.TryParse(a.Substring(i), out row) || row < 1)
                throw new ArgumentException("'" + address + "' is not a cell reference.", "address");
            return Rows[row - 1].Cells[col - 1];
        }
    }

    public class WorksheetDisplayOptions
    {
        private readonly FrozenPaneSettings frozenPaneSettings = new FrozenPaneSettings();
        public bool PanesAreFrozen { get; set; }
        public FrozenPaneSettings FrozenPaneSettings { get { return frozenPaneSettings; } }
    }

    public class FrozenPaneSettings
    {
        public int FrozenRows { get; set; }
        public int FrozenColumns { get; set; }
    }

    // Rows are created the first time they are reached through the indexer; enumeration gives the created rows.
    public class WorksheetRowCollection : IEnumerable<WorksheetRow>
    {
        private readonly Worksheet worksheet;
        private readonly SortedDictionary<int, WorksheetRow> rows = new SortedDictionary<int, WorksheetRow>();

        internal WorksheetRowCollection(Worksheet worksheet) { this.worksheet = worksheet; }

        public WorksheetRow this[int index]
        {
            get
            {
                if (index < 0) throw new ArgumentOutOfRangeException("index");
                WorksheetRow row;
                if (!rows.TryGetValue(index, out row)) rows[index] = row = new WorksheetRow(worksheet, index);
                return row;
            }
        }

        public IEnumerator<WorksheetRow> GetEnumerator() { return rows.Values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class WorksheetRow
    {
        private readonly WorksheetCellCollection cells;

        internal WorksheetRow(Worksheet worksheet, int index)
        {
            Worksheet = worksheet;
            Index = index;
            Height = -1;
            cells = new WorksheetCellCollection(this);
        }

        public Worksheet Worksheet { get; private set; }
        public int Index { get; private set; }
        public WorksheetCellCollection Cells { get { return cells; } }
        public bool Hidden { get; set; }
        public int OutlineLevel { get; set; }
        // Height in twips (1/20 point); -1 means default.
        public int Height { get; set; }
    }

    // Cells are created the first time they are reached through the indexer; Count and enumeration cover the
    // created cells.
    public class WorksheetCellCollection : IEnumerable<WorksheetCell>
    {
        private readonly WorksheetRow row;
        private readonly SortedDictionary<int, WorksheetCell> cells = new SortedDictionary<int, WorksheetCell>();

        internal WorksheetCellCollection(WorksheetRow row) { this.row = row; }

        public WorksheetCell this[int index]
        {
            get
            {
                if (index < 0) throw new ArgumentOutOfRangeException("index");
                WorksheetCell cell;
                if (!cells.TryGetValue(index, out cell)) cells[index] = cell = new WorksheetCell(row, index);
                return cell;
            }
        }

        public int Count { get { return cells.Count; } }

        public IEnumerator<WorksheetCell> GetEnumerator() { return cells.Values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class WorksheetCell
    {
        private readonly WorksheetRow row;
        private readonly int columnIndex;
        private readonly WorksheetCellFormat cellFormat = new WorksheetCellFormat();
        private object value;
        private string formula;

        internal WorksheetCell(WorksheetRow row, int columnIndex)
        {
            this.row = row;
            this.columnIndex = columnIndex;
        }

        public IWorksheetCellFormat CellFormat { get { return cellFormat; } }
        public WorksheetCellComment Comment { get; set; }

        // Setting a value clears the formula; ApplyFormula keeps the formula text (nothing is calculated) and
        // clears the value.
        public object Value
        {
            get { return value; }
            set { this.value = value is DBNull ? null : value; formula = null; }
        }

        public void ApplyFormula(string formula)
        {
            if (string.IsNullOrEmpty(formula)) throw new ArgumentNullException("formula");
            value = null;
            this.formula = formula.StartsWith("=") ? formula : "=" + formula;
        }

        // Absolute A1 reference of the cell, for example "$C$12".
        public override string ToString()
        {
            StringBuilder column = new StringBuilder();
            for (int n = columnIndex + 1; n > 0; n = (n - 1) / 26) column.Insert(0, (char)('A' + (n - 1) % 26));
            return "$" + column + "$" + (row.Index + 1);
        }
    }

    public class WorksheetColumnCollection : IEnumerable<WorksheetColumn>
    {
        private readonly SortedDictionary<int, WorksheetColumn> columns = new SortedDictionary<int, WorksheetColumn>();

        internal WorksheetColumnCollection() { }

        public WorksheetColumn this[int index]
        {
            get
            {
                if (index < 0) throw new ArgumentOutOfRangeException("index");
                WorksheetColumn column;
                if (!columns.TryGetValue(index, out column)) columns[index] = column = new WorksheetColumn();
                return column;
            }
        }

        public IEnumerator<WorksheetColumn> GetEnumerator() { return columns.Values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class WorksheetColumn
    {
        private readonly WorksheetCellFormat cellFormat = new WorksheetCellFormat();

        internal WorksheetColumn() { Width = 2340; }

        // Width in 1/256 of a character.
        public int Width { get; set; }
        public bool Hidden { get; set; }
        public IWorksheetCellFormat CellFormat { get { return cellFormat; } }
    }

    public interface IWorkbookFont
    {
        ExcelDefaultableBoolean Bold { get; set; }
        ExcelDefaultableBoolean Italic { get; set; }
        ExcelDefaultableBoolean Strikeout { get; set; }
        FontUnderlineStyle UnderlineStyle { get; set; }
        // Height in twips (1/20 point); -1 means default.
        int Height { get; set; }
        string Name { get; set; }
        Color Color { get; set; }
    }

    public class WorkbookFont : IWorkbookFont
    {
        public WorkbookFont() { Height = -1; Color = default(Color); }
        public ExcelDefaultableBoolean Bold { get; set; }
        public ExcelDefaultableBoolean Italic { get; set; }
        public ExcelDefaultableBoolean Strikeout { get; set; }
        public FontUnderlineStyle UnderlineStyle { get; set; }
        public int Height { get; set; }
        public string Name { get; set; }
        public Color Color { get; set; }
    }

    public interface IWorksheetCellFormat
    {
        HorizontalCellAlignment Alignment { get; set; }
        VerticalCellAlignment VerticalAlignment { get; set; }
        string FormatString { get; set; }
        ExcelDefaultableBoolean WrapText { get; set; }
        IWorkbookFont Font { get; }
        FillPatternStyle FillPattern { get; set; }
        Color FillPatternForegroundColor { get; set; }
        CellBorderLineStyle BottomBorderStyle { get; set; }
        Color LeftBorderColor { get; set; }
        Color BottomBorderColor { get; set; }
    }

    public class WorksheetCellFormat : IWorksheetCellFormat
    {
        private readonly WorkbookFont font = new WorkbookFont();

        public WorksheetCellFormat() { FillPatternForegroundColor = LeftBorderColor = BottomBorderColor = default(Color); }

        public HorizontalCellAlignment Alignment { get; set; }
        public VerticalCellAlignment VerticalAlignment { get; set; }
        public string FormatString { get; set; }
        public ExcelDefaultableBoolean WrapText { get; set; }
        public IWorkbookFont Font { get { return font; } }
        public FillPatternStyle FillPattern { get; set; }
        public Color FillPatternForegroundColor { get; set; }
        public CellBorderLineStyle BottomBorderStyle { get; set; }
        public Color LeftBorderColor { get; set; }
        public Color BottomBorderColor { get; set; }
    }

    // Text with fonts applied to ranges of characters.
    public class FormattedString
    {
        private readonly string text;
        private readonly List<FormattedStringFont> fonts = new List<FormattedStringFont>();

        public FormattedString(string unformattedString) { text = unformattedString ?? string.Empty; }

        // Font for the characters from startIndex to the end of the text.
        public FormattedStringFont GetFont(int startIndex)
        {
            return GetFont(startIndex, text.Length - startIndex);
        }

        // Font for the characters [startIndex, startIndex + length); the same range gives the same font object.
        public FormattedStringFont GetFont(int startIndex, int length)
        {
            if (startIndex < 0 || length < 0 || startIndex + length > text.Length)
                throw new ArgumentOutOfRangeException("startIndex");
            foreach (FormattedStringFont f in fonts)
                if (f.StartIndex == startIndex && f.Length == length) return f;
            FormattedStringFont font = new FormattedStringFont(startIndex, length);
            fonts.Add(font);
            return font;
        }

        public override string ToString() { return text; }
    }

    public class FormattedStringFont : WorkbookFont
    {
        internal FormattedStringFont(int startIndex, int length)
        {
            StartIndex = startIndex;
            Length = length;
        }

        internal int StartIndex { get; private set; }
        internal int Length { get; private set; }
    }

    public class WorksheetCellComment
    {
        public WorksheetCellComment() { Text = new FormattedString(string.Empty); }
        public FormattedString Text { get; set; }
    }

    public abstract class WorksheetShape
    {
        public WorksheetCell TopLeftCornerCell { get; set; }
        public WorksheetCell BottomRightCornerCell { get; set; }
    }

    public class WorksheetShapeCollection : IEnumerable<WorksheetShape>
    {
        private readonly List<WorksheetShape> items = new List<WorksheetShape>();

        public void Add(WorksheetShape shape)
        {
            if (shape == null) throw new ArgumentNullException("shape");
            items.Add(shape);
        }

        public IEnumerator<WorksheetShape> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public class WorksheetImage : WorksheetShape
    {
        private readonly Image image;

        public WorksheetImage(Image image)
        {
            if (image == null) throw new ArgumentNullException("image");
            this.image = image;
        }
    }

    public class WorksheetShapeGroup : WorksheetShape
    {
        private readonly WorksheetShapeCollection shapes = new WorksheetShapeCollection();
        public WorksheetShapeCollection Shapes { get { return shapes; } }
    }

    public class WorksheetMergedCellsRegion
    {
        private readonly Worksheet worksheet;
        private readonly WorksheetCellFormat cellFormat = new WorksheetCellFormat();

        internal WorksheetMergedCellsRegion(Worksheet worksheet, int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            this.worksheet = worksheet;
            FirstRow = firstRow;
            FirstColumn = firstColumn;
            LastRow = lastRow;
            LastColumn = lastColumn;
        }

        internal int FirstRow { get; private set; }
        internal int FirstColumn { get; private set; }
        internal int LastRow { get; private set; }
        internal int LastColumn { get; private set; }

        public IWorksheetCellFormat CellFormat { get { return cellFormat; } }

        // The value of a merged region is the value of its top-left cell.
        public object Value
        {
            get { return worksheet.Rows[FirstRow].Cells[FirstColumn].Value; }
            set { worksheet.Rows[FirstRow].Cells[FirstColumn].Value = value; }
        }
    }

    public class WorksheetMergedCellsRegionCollection : IEnumerable<WorksheetMergedCellsRegion>
    {
        private readonly Worksheet worksheet;
        private readonly List<WorksheetMergedCellsRegion> items = new List<WorksheetMergedCellsRegion>();

        internal WorksheetMergedCellsRegionCollection(Worksheet worksheet) { this.worksheet = worksheet; }

        // Adds the region; it may not overlap a region already in the sheet.
        public WorksheetMergedCellsRegion Add(int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            if (firstRow < 0 || firstColumn < 0 || lastRow < firstRow || lastColumn < firstColumn)
                throw new ArgumentOutOfRangeException("firstRow");
            foreach (WorksheetMergedCellsRegion r in items)
                if (firstRow <= r.LastRow && r.FirstRow <= lastRow && firstColumn <= r.LastColumn && r.FirstColumn <= lastColumn)
                    throw new InvalidOperationException("The region overlaps a merged region already in the worksheet.");
            WorksheetMergedCellsRegion region = new WorksheetMergedCellsRegion(worksheet, firstRow, firstColumn, lastRow, lastColumn);
            items.Add(region);
            return region;
        }

        public IEnumerator<WorksheetMergedCellsRegion> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }
}
