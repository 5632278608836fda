/*
 * Turns a flat table into an indented outline with subtotal heading rows, inserted into the same
 * table. TableSort first strips any heading rows it added earlier, recognised by Tag in TagColumn,
 * and re-indents the detail descriptions. It then walks the distinct values of GroupColumns level
 * by level, adding one heading row per value; the heading's description comes from an
 * ITableNameList and its SumColumns hold that group's totals. Group appends the headings at the
 * end of the table, so placing them among their details depends on the sort expression that Sort
 * applies to a copy. TableNameList looks up a name for a code in another table.
 */
using System;
using System.Data;
using System.Linq;

using DevExpress.XtraReports.UI;


namespace SmReport
{
    public class TableSort
    {
        /// <summary>
        /// This is the caller's table itself; Group and Reset add, remove and edit its rows in
        /// place.
        /// </summary>
        DataTable _data;
        /// <summary>
        /// Cache of the distinct group-column combinations, filled on the first successful read of
        /// DistinctData.
        /// </summary>
        private DataTable _distinctData;

        private ITableNameList _nameList;

        private string _tagColumn;
        private string _sort;
        private string _descriptColumn;

        private string[] _groupColumns;
        private string[] _sumColumns;

        /// <summary>
        /// Marker written to TagColumn on inserted heading rows; the next reset removes every row
        /// whose tag text equals it exactly.
        /// </summary>
        private string _tag = " ";

        private char _padChar = ' ';
        /// <summary>
        /// Indent per group level: a heading at level n gets SpaceCount times n pad characters.
        /// </summary>
        private int _spaceCount = 4;

        public TableSort()
        {
        }

        public TableSort(DataTable data)
        {
            OriginalData = data;
        }

        public DataTable OriginalData
        {
            get { return _data; }
            set { _data = value; }
        }

        public string TagColumn
        {
            get { return _tagColumn; }
            set { _tagColumn = value; }
        }
        public string DescriptColumn
        {
            get { return _descriptColumn; }
            set { _descriptColumn = value; }
        }

        public string SortExpression
        {
            get { return _sort; }
            set { _sort = value; }
        }

        public string[] SumColumns
        {
            get { return _sumColumns; }
            set { _sumColumns = value; }
        }

        public string[] GroupColumns
        {
            get { return _groupColumns; }
            set { _groupColumns = value; }
        }

        public string Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public char PadChar
        {
            get { return _padChar; }
            set { _padChar = value; }
        }

        public int SpaceCount
        {
            get { return _spaceCount; }
            set { _spaceCount = value; }
        }

        public ITableNameList NameList
        {
            get { return _nameList; }
            set { _nameList = value; }
        }

        public DataTable DistinctData
        {
            get
            {
                // Once built, the cached table is returned without rechecking OriginalData or
                // GroupColumns.
                if (_distinctData != null)
                {
                    return _distinctData;
                }

                if (_data == null)
                {
                    return null;
                }
                if (_groupColumns == null || _groupColumns.Length == 0)
                {
                    return null;
                }

                // Each GroupColumns entry must be a whole column name of the table, or there is
                // nothing to group.
                for (int i=0; i < _groupColumns.Length; i ++)
                {
                    if (!IsColumnName(_groupColumns[i]))
                    {
                        return null;
                    }
                }

                try
                {
                    // ToTable with distinct true keeps one row per combination, e.g. rows (N,B1),
                    // (N,B1), (N,B2) give (N,B1), (N,B2).
                    _distinctData = _data.DefaultView.ToTable(true, _groupColumns);
                    return _distinctData;
                }
                catch (Exception)
                {
                    _distinctData = null;
                }

                return _distinctData;
            }
        }

        private void ResetData(int padLeftCount)
        {
            // Without a valid TagColumn or data, nothing is removed or indented.
            if (string.IsNullOrEmpty(TagColumn))
            {
                return;
            }

            if (!IsColumnName(TagColumn))
            {
                return;
            }

            if (OriginalData == null)
            {
                return;
            }

            DataRow row;

            for (int i = 0; i < _data.Rows.Count; i++)
            {
                row = _data.Rows[i];
                if (row[TagColumn].ToString() == Tag)
                {
                    // RemoveAt shifts later rows down, so i steps back to check the row that moved
                    // into this slot.
                    _data.Rows.RemoveAt(i);
                    i--;
                }
                else
                {
                    // Descriptions are trimmed and then padded again, so repeated calls do not
                    // stack indentation. DescriptColumn must exist in the table.
                    row[DescriptColumn] = new string(PadChar, padLeftCount) + row[DescriptColumn].ToString().Trim();
                }
            }
        }

        private bool IsColumnName(string columnName)
        {
            if (_data == null || string.IsNullOrEmpty(columnName))
            {
                return false;
            }
            for (int i = 0; i < _data.Columns.Count; i++)
            {
                if (_data.Columns[i].ColumnName == columnName)
                {
                    return true;
                }
            }
            return false;
        }

        private void AddGroupName(int initial, DataTable data)
        {
            // Recursion ends past the last group level, or when the previous level's filter
            // matched no rows and passed null.
            if (_groupColumns == null || data == null || initial >= _groupColumns.Length)
            {
                return;
            }

            string name = "";
            string code = "";
            try
            {
                DataRow row;
                // An entry is split on ';' and distinct rows are taken over those columns; only
                // the first column's value becomes the group code.
                string[] groups = _groupColumns[initial].Split(";".ToCharArray());
                DataTable group = data.DefaultView.ToTable(true, groups);

                for (int i = 0; i < group.Rows.Count; i++)
                {
                    code = group.Rows[i][0].ToString();
                    // NameList must be set before grouping. Its answer becomes the heading text,
                    // e.g. "<<Ungroup>>" from TableNameList for an unknown code.
                    name = NameList.GetName(code);

                    row = _data.NewRow();

                    row[DescriptColumn] = new string(PadChar, SpaceCount * initial) + name;
                    row[TagColumn] = Tag;
                    row[_groupColumns[initial]] = code;

                    // Outer group values are copied from the first row of this subset; every row
                    // in it shares them because each level filters on the codes above it.
                    for (int j = initial - 1; j >= 0; j--)
                    {
                        row[_groupColumns[j]] = data.Rows[0][_groupColumns[j]];
                    }
                    // Sums are computed over the whole table before this row and its sub-headings
                    // are added, so heading rows never count toward their own totals. Quotes are
                    // doubled, so code O'Neil filters as 'O''Neil'.
                    AddSum(row, GetSumExpression(initial, _groupColumns[initial] + "='" + code.Replace("'", "''") + "'", data));

                    _data.Rows.Add(row);


                    DataTable next = null;
                    // Narrows this level's rows to the current code and recurses, giving
                    // depth-first order: the heading for A, then A's sub-headings, then the next
                    // code.
                    var rows = data.Select(_groupColumns[initial] + "='" + code.Replace("'", "''") + "'");
                    if (rows.Any())
                    {
                        next = rows.CopyToDataTable();
                    }

                    AddGroupName(initial + 1, next);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void AddSum(DataRow row, string expression)
        {
            // With no sum columns or no row, the heading's sum cells stay empty.
            if (_sumColumns == null || _sumColumns.Length == 0)
            {
                return;
            }

            if (row == null)
            {
                return;
            }
            try
            {
                for (int i = 0; i < _sumColumns.Length; i++)
                {
                    // Compute returns DBNull when no row matches. Any exception silently ends the
                    // loop, leaving this and later sum columns unset.
                    var sum = _data.Compute("SUM(" + _sumColumns[i] + ")",
                            expression);
                    row[_sumColumns[i]] = sum;
                }
            }
            catch (Exception)
            {
            }
        }

        private string GetSumExpression(int count, string defaultExpression, DataTable group)
        {
            string expression = defaultExpression;
            for (int i = 0; i < count; i ++)
            {
                // Adds one clause per outer level, taken from the subset's first row; e.g. count
                // 2, groups Region, Branch, Item and code X give Item='X' and Region='N' and
                // Branch='B1'.
                expression = expression + " and " + _groupColumns[i] + "='" + group.Rows[0][_groupColumns[i]].ToString().Replace("'", "''") + "'";
            }
            return expression;
        }

        public DataTable Reset()
        {
            // Pad 0 removes the headings and leaves the details unindented; the caller's own table
            // is returned, not a copy.
            ResetData(0);
            return _data;
        }
        public DataTable Group()
        {
            if (_data == null)
            {
                return null;
            }

            if (_groupColumns != null)
            {
                // Details are indented one level deeper than the deepest heading: with 2 group
                // columns and SpaceCount 4, headings sit at 0 and 4, and details at 12.
                ResetData(SpaceCount * (_groupColumns.Length + 1));
            }
            // If DistinctData is null, e.g. because a group column name is not in the table, only
            // the reset is applied.
            AddGroupName(0, DistinctData);
            return _data;
        }
        public DataTable Sort()
        {
            return Sort(SortExpression);
        }
        public DataTable Sort(string sort)
        {
            if (sort == null || sort == "")
            {
                // An empty expression returns the grouped table itself, with headings still at the
                // end.
                return Group();
            }

            DataTable data = Group();

            if (data == null)
            {
                return null;
            }

            // Select with an empty filter returns every row in sort order; copying makes that
            // order a new table, leaving OriginalData grouped but unsorted.
            DataRow[] rows = data.Select("", sort);

            // CopyToDataTable throws on an empty sequence, so an empty table gives null.
            if (rows.Any())
            {
                return rows.CopyToDataTable();
            }

            return null;
        }
    }

    public class TableNameList : ITableNameList
    {
        DataTable _data;
        string _codeColumn;
        string _nameColumn;

        public TableNameList()
        {
        }

        public TableNameList(DataTable data)
        {
            Data = data;
        }

        public DataTable Data
        {
            get { return _data; }
            set { _data = value; }
        }

        public string CodeColumn
        {
            get { return _codeColumn; }
            set { _codeColumn = value; }
        }

        public string NameColumn
        {
            get { return _nameColumn; }
            set { _nameColumn = value; }
        }

        private bool IsColumnName(string columnName)
        {
            if (_data == null || string.IsNullOrEmpty(columnName))
            {
                return false;
            }
            for (int i = 0; i < _data.Columns.Count; i++)
            {
                if (_data.Columns[i].ColumnName == columnName)
                {
                    return true;
                }
            }
            return false;
        }

        public string GetName(string code)
        {
            // Both column names must exist in Data; otherwise every lookup returns the fixed
            // invalid-column text.
            if (!IsColumnName(CodeColumn) || !IsColumnName(NameColumn))
            {
                return "<<Invalid column name>>";
            }
            DataRow row;

            // Linear scan in which the first matching row wins, so duplicate codes resolve to the
            // earliest row; a DBNull code reads as an empty string.
            for (int i = 0; i < _data.Rows.Count; i++)
            {
                row = _data.Rows[i];
                if (row[CodeColumn].ToString() == code)
                {
                    return row[NameColumn].ToString();
                }
            }
            return "<<Ungroup>>";
        }
    }

    /// <summary>
    /// The only lookup TableSort needs for heading text, so any code-to-name source can be used.
    /// </summary>
    public interface ITableNameList
    {
        string GetName(string code);
    }

}
