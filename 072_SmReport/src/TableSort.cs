/*
 * Builds a grouped report in place: for each level of GroupColumns it appends header rows to
 * OriginalData that carry a name from NameList, an indented description and per-group sums of
 * SumColumns, and Sort can then order the result into a new table. Callers set OriginalData first,
 * because every column setter and check resolves names against it. Then they set the column
 * properties and NameList, and call Group, Sort or Reset. Header rows are recognised only by
 * holding Tag in TagColumn, which lets ResetData strip them before a regrouping and re-indent the
 * detail rows. DistinctData caches the distinct group-value combinations that seed the recursion
 * in AddGroupName.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;

namespace SmReport
{
    /// <summary>
    /// TableSort
    /// </summary>
    public class TableSort
    {
        #region Private members
        /// <summary>
        /// _data(DataTable)
        /// </summary>
        private DataTable _data;
        /// <summary>
        /// _distinctData(DataTable)
        /// </summary>
        private DataTable _distinctData;
        /// <summary>
        /// _nameList(ITableNameList)
        /// </summary>
        private ITableNameList _nameList;
        /// <summary>
        /// _tag(string)
        /// </summary>
        private string _tag = " ";
        /// <summary>
        /// _tagColumn(string)
        /// </summary>
        private string _tagColumn;
        /// <summary>
        /// _sort(string)
        /// </summary>
        private string _sort;
        /// <summary>
        /// _descriptColumn(string)
        /// </summary>
        private string _descriptColumn;
        /// <summary>
        /// List of string
        /// </summary>
        private string[] _groupColumns;
        /// <summary>
        /// List of string
        /// </summary>
        private string[] _sumColumns;
        /// <summary>
        /// PadChar(char)
        /// </summary>
        private char _padChar = ' ';
        /// <summary>
        /// SpaceCount(int)
        /// </summary>
        private int _spaceCount = 4;
        #endregion

        #region Constructor
        /// <summary>
        /// Construct TableSort class
        /// </summary>
        public TableSort()
        {

        }
        /// <summary>
        /// Construct TableSort class
        /// </summary>
        /// <param name="data"></param>
        public TableSort(DataTable data)
        {
            // Only stores the reference; Group and Reset add, remove and edit rows of this same
            // table rather than a copy.
            this.OriginalData = data;

        }
        #endregion

        #region Properties
        /// <summary>
        /// Sets the original data
        /// </summary>
        public DataTable OriginalData
        {
            get
            {
                return this._data;
            }
            set
            {
                this._data = value;
            }
        }
        /// <summary>
        /// Sets tag column
        /// </summary>
        public string TagColumn
        {
            get
            {
                return this._tagColumn;
            }
            set
            {
                this._tagColumn = value;
                // An unknown name is only reported to the debug output and kept; while
                // OriginalData is null every name counts as unknown.
                if (!IsColumnName(_tagColumn))
                    Debug.WriteLine(string.Format("Column {0} is invalid.", _tagColumn));
            }
        }
        /// <summary>
        /// Sets DescriptColumn
        /// </summary>
        public string DescriptColumn
        {
            get
            {
                return this._descriptColumn;
            }
            set
            {
                this._descriptColumn = value;
                // Header and detail rows get their indented text in this column; ResetData and
                // AddGroupName write to it without checking it, so it must exist by then.
                if (!IsColumnName(_descriptColumn))
                    Debug.WriteLine(string.Format("Column {0} is invalid.", _descriptColumn));
            }
        }
        /// <summary>
        /// Sets SortExpression
        /// </summary>
        public string SortExpression
        {
            get
            {
                return this._sort;
            }
            set
            {
                // Used by the parameterless Sort as a DataTable sort string such as "Region ASC,
                // Amount DESC"; null or empty means grouping without sorting.
                this._sort = value;
            }
        }
        /// <summary>
        /// Sets SumColumns
        /// </summary>
        public string[] SumColumns
        {
            get
            {
                return this._sumColumns;
            }
            set
            {
                this._sumColumns = value;
                // A null array is accepted without warning, and AddSum then adds no totals.
                if (_sumColumns == null)
                    return;
                for (int i = 0; i < _sumColumns.Length; i++)
                    if (!IsColumnName(_sumColumns[i]))
                        Debug.WriteLine(string.Format("Column {0} is invalid.", _sumColumns[i]));
            }
        }
        /// <summary>
        /// Sets GroupName
        /// </summary>
        public string[] GroupColumns
        {
            get
            {
                return this._groupColumns;
            }
            set
            {
                this._groupColumns = value;
                // Null is stored and makes Group skip the re-indent and add no header rows.
                if (_groupColumns == null)
                    return;
                if (_groupColumns == null || _groupColumns.Length == 0)
                    Debug.WriteLine("Cannot set group columns name is null or empty.");
                // Each entry is one grouping level, outermost first; its index is the level used
                // for indentation and for the outer-level filters in GetSumExpression.
                for (int i = 0; i < _groupColumns.Length; i++)
                    if (!IsColumnName(_groupColumns[i]))
                        Debug.WriteLine(string.Format("Column {0} is invalid.", _groupColumns[i]));
            }
        }

        /// <summary>
        /// Get tag
        /// </summary>
        public string Tag
        {
            get
            {
                return this._tag;
            }
            set
            {
                this._tag = value;
            }
        }
        /// <summary>
        /// Sets given char
        /// </summary>
        public char PadChar
        {
            get
            {
                return this._padChar;
            }
            set
            {
                this._padChar = value;
            }
        }
        /// <summary>
        /// Sets space count
        /// </summary>
        public int SpaceCount
        {
            get
            {
                return this._spaceCount;
            }
            set
            {
                this._spaceCount = value;
            }
        }
        /// <summary>
        /// Sets name list
        /// </summary>
        public ITableNameList NameList
        {
            get
            {
                return this._nameList;
            }
            set
            {
                this._nameList = value;
            }
        }
        /// <summary>
        /// Get distinct data
        /// </summary>
        public DataTable DistinctData
        {
            get
            {
                // Computed once and cached, so later changes to OriginalData or GroupColumns do
                // not refresh it and the recursion keeps seeding from the first result.
                if (_distinctData != null)
                    return _distinctData;
                else if (_data == null)
                    return null;
                else if (_groupColumns == null || _groupColumns.Length == 0)
                    return null;
                else
                {
                    // One unknown group column makes the whole result null, and Group then adds no
                    // header rows.
                    for (int i = 0; i < _groupColumns.Length; i++)
                        if (!IsColumnName(_groupColumns[i]))
                            return null;
                    try
                    {
                        // Distinct ToTable keeps one row per combination of group values, e.g.
                        // rows (N,S1), (N,S1), (N,S2) give (N,S1), (N,S2).
                        _distinctData = this._data.DefaultView.ToTable(true, _groupColumns);
                        return _distinctData;
                    }
                    catch (Exception ex)
                    {
                        // The failure is only logged; the cache stays null, so the next read tries
                        // again.
                        Debug.WriteLine(ex.Message);
                        _distinctData = null;
                    }
                    return _distinctData;
                }
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Resets the space in data and remove detail row.
        /// </summary>
        /// <param name="padLeftCount">Number of pad characters.</param>
        private void ResetData(int padLeftCount)
        {
            // Nothing changes unless TagColumn names an existing column and data is present.
            if (string.IsNullOrEmpty(this.TagColumn) || !IsColumnName(this.TagColumn) || OriginalData == null)
                return;
            DataRow row;
            for (int i = 0; i < _data.Rows.Count; i++)
            {
                row = _data.Rows[i];
                // Rows whose tag equals Tag are header rows from an earlier Group and are dropped;
                // every other row counts as detail and gets its description trimmed and re-padded
                // to padLeftCount characters.
                if (row[this.TagColumn].ToString() == Tag)
                {
                    _data.Rows.RemoveAt(i);
                    // Stepping back keeps the row that moved into index i after the removal from
                    // being skipped.
                    i--;
                }
                else
                    row[this.DescriptColumn] = new string(PadChar, padLeftCount) + row[this.DescriptColumn].ToString().Trim();
            }
        }
        /// <summary>
        /// Determines whether the given column name is available
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>logic value</returns>
        private bool IsColumnName(string columnName)
        {
            // Column names must match exactly and case-sensitively; null data or an empty name
            // counts as missing.
            if (this._data == null || string.IsNullOrEmpty(columnName))
                return false;
            else
            {
                for (int i = 0; i < _data.Columns.Count; i++)
                    if (_data.Columns[i].ColumnName == columnName)
                        return true;

                return false;
            }
        }
        /// <summary>
        /// Adds group names(recursively)
        /// </summary>
        /// <param name="initial">Initial value</param>
        /// <param name="data">Source data</param>
        private void AddGroupName(int initial, DataTable data)
        {
            // Recursion ends past the last level or when the parent subset matched no rows and
            // arrived as null.
            if (_groupColumns == null || data == null ||initial >= this._groupColumns.Length)
                return;
            string descript = "";
            string code = "";
            try
            {
                DataRow row;
                string[] codeCol = _groupColumns[initial].Split(";".ToCharArray());
                DataTable tempData = data.DefaultView.ToTable(true, codeCol);
                for (int i = 0; i < tempData.Rows.Count; i++)
                {
                    code = tempData.Rows[i][0].ToString(); 
                    // NameList must be set, otherwise the call fails and the exception is rethrown
                    // below. The header text is the name padded by SpaceCount per level, e.g. 8
                    // pad characters at level 2 with SpaceCount 4.
                    descript = NameList.GetName(code);
                    row = _data.NewRow();
                    row[DescriptColumn] = new string(PadChar, SpaceCount * initial) + descript;
                    row[TagColumn] = Tag;
                    row[_groupColumns[initial]] = code;
                    // Outer-level group values come from the subset's first row, which is valid
                    // because the subset was already filtered by every outer level.
                    for (int j = initial - 1; j >= 0; j--)
                        row[_groupColumns[j]] = data.Rows[0][_groupColumns[j]];

                    // Single quotes are doubled so a code such as A'1 stays a valid literal in
                    // DataTable filter syntax.
                    string filterCode = code.Replace("'", "''");
                    // Sums are taken before this header and its children are added, so only detail
                    // rows match: sibling headers differ in this level's value, and shallower
                    // headers hold no value in this column.
                    AddSum(row, GetSumExpression(initial, this._groupColumns[initial] + "='" + filterCode + "'", data));
                    _data.Rows.Add(row);
                    DataTable newData=null;
                    // Only this level's column is filtered because the subset already matches all
                    // outer levels; no match leaves newData null and ends the branch.
                    var query = data.Select(_groupColumns[initial] + "='" + filterCode + "'");
                    if (query.Any())
                        newData = query.CopyToDataTable<DataRow>();

                    AddGroupName(initial + 1, newData);
                }
            }
            catch (Exception ex)
            {
                // A failure stops the grouping and is passed on to the caller. Rows already added
                // stay in the table.
                Debug.WriteLine("=============== AddGroupName Error ======================");
                Debug.WriteLine(string.Format("Initial: {0}", initial));
                Debug.WriteLine(string.Format("Code: {0}", code));
                Debug.WriteLine(string.Format("Descript: {0}", descript));
                Debug.WriteLine(ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Adds sum for given row
        /// </summary>
        /// <param name="row">Current row</param>
        /// <param name="expression">Expression</param>
        private void AddSum(DataRow row, string expression)
        {
            // Without sum columns, header rows get no totals.
            if (this._sumColumns == null || this._sumColumns.Length == 0)
                return;
            if (row == null)
            { }
            else
            {
                try
                {
                    object sum;
                    for (int i = 0; i < this._sumColumns.Length; i++)
                    {
                        // Compute sums the column over every row of OriginalData matching the
                        // expression and yields DBNull when none match; a failure is logged and
                        // skips the remaining columns for this row.
                        sum = _data.Compute("SUM(" + this._sumColumns[i] + ")", expression);
                        row[this._sumColumns[i]] = sum;
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Get summary expressoin for given parameters
        /// </summary>
        /// <param name="count">Number of column</param>
        /// <param name="defaultExpression">Default expression</param>
        /// <param name="group">Source data</param>
        /// <returns>string</returns>
        private string GetSumExpression(int count, string defaultExpression, DataTable group)
        {
            string exp = defaultExpression;
            // With GroupColumns {Region, Store}, level 1, code S1 and a subset whose first row has
            // Region N, the result is "Store='S1' and Region='N'".
            for (int i = 0; i < count; i++)
                exp += " and " + this._groupColumns[i] + "='" + group.Rows[0][this._groupColumns[i]].ToString().Replace("'", "''") + "'";

            Debug.WriteLine(exp);
            return exp;
        }
        #endregion
        #region Method

        /// <summary>
        /// Resets all options set in the object.
        /// </summary>
        /// <returns></returns>
        public DataTable Reset()
        {
            // Strips header rows and trims descriptions with zero padding, returning the same
            // table; the cached DistinctData and all properties stay as they are.
            this.ResetData(0);
            return _data;
        }
        /// <summary>
        /// Groups the data with the specific group columns and tags.
        /// </summary>
        /// <returns></returns>
        public DataTable Group()
        {
            if (_data == null)
                return null;
            // With SpaceCount 4 and two group columns, detail rows get 12 pad characters while
            // headers at levels 0 and 1 get 0 and 4.
            if (_groupColumns != null)
                this.ResetData(this.SpaceCount * (this._groupColumns.Length + 1));

            // Header rows are appended after all detail rows, so only a sort expression orders
            // them relative to their details.
            AddGroupName(0, this.DistinctData);
            return _data;
        }
        /// <summary>
        /// Groups and sorts the data with the specific columns defined in SortExpression.
        /// </summary>
        /// <returns></returns>
        public DataTable Sort()
        {
            return Sort(SortExpression);
        }
        /// <summary>
        /// Groups and sorts the data with the specific columns.
        /// </summary>
        /// <param name="sort">The Expression for sorting</param>
        /// <returns></returns>
        public DataTable Sort(string sort)
        {
            // Without a sort, the grouped OriginalData itself is returned, not a copy.
            if (sort == null || sort == "")
                return Group();
            DataTable data = Group();
            if (data == null)
                return null;
            // An empty filter selects all rows in sort order; header and detail rows are ordered
            // together by the same expression into a new table.
            DataRow[] row = data.Select("", sort);
            // A grouped table with no rows gives null, because CopyToDataTable throws on an empty
            // sequence.
            if (row.Any())
                return row.CopyToDataTable<DataRow>();
            else
                return null;
        }

       
        #endregion

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public static void Clear()
        {
            // Static and independent of any instance; it only sets the shared StartupBase.SysObj
            // to null.
            JalroTra.StartupBase.SysObj = null;
        }
    }
}
