using System;
using System.Linq;
using System.Data;
using System.Diagnostics;

namespace Arcd1
{
    /// <summary>
    /// Groups OriginalData in place. It appends one heading row per distinct group value at each
    /// level, with subtotals, and marks heading rows by storing Tag in TagColumn. Detail rows must
    /// never carry Tag in that column, or ResetData deletes them.
    /// </summary>
    class SortTable
    {
        #region Member Variable

        private DataTable dtData, dtDistinctData;
        private SortTableNameList oNameList;
        private string sTagColumn, sTag = " ", sSort;
        private string sCodeColumn, sDescriptColumn;
        private string[] sGroupColumns, sSumColumns;
        private char cPadChar = ' ';
        private int iSpaceCount = 4;

        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Create a SortTable instance.
        /// </summary>
        public SortTable() { }
        /// <summary>
        /// Create a SortTable instance.
        /// </summary>
        /// <param name="data">The data is going to sort.</param>
        public SortTable(DataTable data)
        {
            OriginalData = data;
        }

        #endregion

        #region Property

        /// <summary>
        /// Gets or sets the data is going to sort.
        /// </summary>
        public DataTable OriginalData { get { return dtData; } set { dtData = value; } }
        /// <summary>
        /// Gets or sets the column name used to TAG data (identify the SortTable add the group name in data or not).
        /// </summary>
        public string TagColumn { get { return sTagColumn; } set { sTagColumn = value; if (!IsColumnName(sTagColumn)) Debug.WriteLine(string.Format("Column {0} is invalid.", sTagColumn)); } }
        /// <summary>
        /// Gets or sets the column name used to store group code.
        /// </summary>
        public string CodeColumn { get { return sCodeColumn; } set { sCodeColumn = value; if (!IsColumnName(sCodeColumn)) Debug.WriteLine(string.Format("Column {0} is invalid.", sCodeColumn)); } }
        /// <summary>
        /// Gets or sets the column name used to store group description.
        /// </summary>
        public string DescriptColumn { get { return sDescriptColumn; } set { sDescriptColumn = value; if (!IsColumnName(sDescriptColumn)) Debug.WriteLine(string.Format("Column {0} is invalid.", sDescriptColumn)); } }
        /// <summary>
        /// Gets or sets the sort expression (will used when Sort method called).
        /// </summary>
        public string SortExpression { get { return sSort; } set { sSort = value; } }
        /// <summary>
        /// Gets or sets the column names use to sum data.
        /// </summary>
        public string[] SumColumns { get { return sSumColumns; } set { sSumColumns = value; if (sSumColumns == null) return; for (int i = 0; i < sSumColumns.Length; i++) if (!IsColumnName(sSumColumns[i])) Debug.WriteLine(string.Format("Column {0} is invalid.", sSumColumns[i])); } }
        /// <summary>
        /// Gets or sets the column names use to group by.
        /// </summary>
        public string[] GroupColumns
        {
            get { return sGroupColumns; }
            set 
            {
                // The cached distinct table depends on the group columns, so it is cleared here.
                // Assigning OriginalData does not clear it.
                sGroupColumns = value; dtDistinctData = null;
                if (sGroupColumns == null) return;
                if (sGroupColumns == null || sGroupColumns.Length == 0) Debug.WriteLine("Cannot set group columns name is null or empty.");
                for (int i = 0; i < sGroupColumns.Length; i++) if (!IsColumnName(sGroupColumns[i])) Debug.WriteLine(string.Format("Column {0} is invalid.", sGroupColumns[i]));
            }
        }

        /// <summary>
        /// Gets or sets the TAG used to identify data is sorted before or not.
        /// </summary>
        public string Tag { get { return sTag; } set { sTag = value; } }
        /// <summary>
        /// Gets or sets the char used when sorted data to make group name look differently (will used when pad group name string).
        /// </summary>
        public char PadChar { get { return cPadChar; } set { cPadChar = value; } }
        /// <summary>
        /// Gets or sets the space count (total chars length groupname will be pad) to make result look differently.
        /// </summary>
        public int SpaceCount { get { return iSpaceCount; } set { iSpaceCount = value; } }
        /// <summary>
        /// Gets or set a SortTableNameList used to get group name by group code.
        /// </summary>
        public SortTableNameList NameList { get { return oNameList; } set { oNameList = value; } }

        /// <summary>
        /// Gets the only DataTable contional columns used to group.
        /// </summary>
        public DataTable DistinctData
        {
            get 
            {
                if (dtDistinctData != null) return dtDistinctData;
                if (dtData == null) return null;
                if (sGroupColumns == null || sGroupColumns.Length == 0) return null;
                for (int i = 0; i < sGroupColumns.Length; i++)
                    if (!IsColumnName(sGroupColumns[i])) return null;

                try
                {
                    // Distinct combinations of the group columns. The result stays cached until
                    // GroupColumns is assigned again or Group is called.
                    dtDistinctData = dtData.DefaultView.ToTable(true, sGroupColumns);
                    return dtDistinctData;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                    dtDistinctData = null;
                }
                return dtDistinctData;
            }
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Removes heading rows left by an earlier Group call and re-indents every other row's
        /// description. Without this, repeated grouping would stack duplicate headings.
        /// </summary>
        private void ResetData(int padLeftCount)
        {
            if (string.IsNullOrEmpty(TagColumn)) return;
            if (!IsColumnName(TagColumn)) return;
            if (OriginalData == null) return;

            DataRow row;
            for (int i = 0; i < dtData.Rows.Count; i++)
            {
                row = dtData.Rows[i];
                if(row[TagColumn].ToString() == Tag)
                {
                    // RemoveAt shifts the following rows down by one, so i is stepped back to
                    // avoid skipping the next row.
                    dtData.Rows.RemoveAt(i);
                    i--;
                }
                else
                    row[DescriptColumn] = new string(PadChar, padLeftCount) + row[DescriptColumn].ToString().Trim();
            }
        }
        private bool IsColumnName(string columnName) 
        {
            if (dtData == null || string.IsNullOrEmpty(columnName)) return false;
            for (int i = 0; i < dtData.Columns.Count; i++)
                if (dtData.Columns[i].ColumnName == columnName) return true;
            return false;
        }
        /// <summary>
        /// Recursive, one call per group level. data holds only the rows of the current parent
        /// group. A null or empty data ends the recursion, as does passing the last level.
        /// </summary>
        private void AddGroupName(int initial, DataTable data)
        {
            if (sGroupColumns == null || data == null || initial >= sGroupColumns.Length) return;
            string desc = "", code = "";

            try
            {
                // Only the first column of the split list supplies the group code.
                string[] arr = sGroupColumns[initial].Split(";".ToCharArray());
                DataTable group = data.DefaultView.ToTable(true, arr);
                
                for(int i =0; i < group.Rows.Count; i++)
                {
                    code = group.Rows[i][0].ToString();
                    desc = NameList.GetName(code);
                                      
                    DataRow row = dtData.NewRow();
                    row[CodeColumn] = code;
                    // Headings are indented by level. With SpaceCount 4 and two levels, level 0
                    // gets 0 chars and level 1 gets 4. Group pads detail rows to 4 * (2 + 1) = 12.
                    row[DescriptColumn] = new string(PadChar, SpaceCount * initial) + desc;
                    row[TagColumn] = Tag;

                    row[sGroupColumns[initial]] = group.Rows[i][0];                    

                    // Every row in data shares the same parent values, so row 0 supplies them for
                    // the upper levels. Deeper group columns stay empty, which keeps this heading
                    // out of deeper subtotals.
                    for (int j = initial - 1; j >= 0; j--)
                        row[sGroupColumns[j]] = data.Rows[0][sGroupColumns[j]];
                    // The subtotal is computed before the heading row is added to dtData.
                    AddSum(row, GetSumExpression(initial, GetFilter(sGroupColumns[initial], group.Rows[i][0], true), data));

                    dtData.Rows.Add(row);

                    DataTable dtTempData = null;
                    // Quotes are doubled so a code containing ' stays a valid filter literal. No
                    // match leaves dtTempData null, which stops the recursion below.
                    var query = data.Select(GetFilter(sGroupColumns[initial], group.Rows[i][0], false));
                    if (query.Any()) dtTempData = query.CopyToDataTable();

                    AddGroupName(initial + 1, dtTempData);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("=============== AddGroupName Error ======================");
                Debug.WriteLine(string.Format("Initial: {0}", initial));
                Debug.WriteLine(string.Format("Code: {0}", code));
                Debug.WriteLine(string.Format("Descript: {0}", desc));
                Debug.WriteLine(ex.Message);                
            }
        }
        private void AddSum(DataRow row, string expression)
        {
            if (sSumColumns == null || sSumColumns.Length == 0) return;
            if (row == null) return;
            try
            {
                object result;
                for (int i = 0; i < sSumColumns.Length; i++)
                {
                    // Sums over all of dtData at call time. When no row matches, DBNull is stored.
                    result = dtData.Compute("SUM(" + sSumColumns[i] + ")", expression);
                    row[sSumColumns[i]] = result;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Builds the filter for one subtotal: this level's code plus each parent level's value.
        /// With groups {"ma_nh","ma_kh"}, count 1 and code K01, the result is "ma_kh='K01' and
        /// ma_nh='N1'".
        /// </summary>
        private string GetSumExpression(int count, string defaultExpression, DataTable group)
        {
            string expression = defaultExpression;
            for (int i = 0 ;i < count; i++)
            {
                expression += " and " + GetFilter(sGroupColumns[i], group.Rows[0][sGroupColumns[i]], true);
            }
            return expression;
        }
        private string GetFilter(string column, object value, bool detailOnly)
        {
            if (!Convert.IsDBNull(value)) return column + "='" + value.ToString().Replace("'", "''") + "'";
            if (!detailOnly) return column + " IS NULL";
            return "(" + column + " IS NULL and ISNULL(" + sTagColumn + ",'') <> '" + sTag.Replace("'", "''") + "')";
        }

        #endregion

        /// <summary>
        /// Reset any change to original data.
        /// </summary>
        /// <returns>A data of original</returns>
        public DataTable Reset()
        {
            ResetData(0);
            return dtData;
        }
        /// <summary>
        /// Group original data everytime when it changed, and ignore current sort expression.
        /// </summary>
        /// <returns>The result of group.</returns>
        public DataTable Group()
        {
            if (dtData == null) return null;
            // Clears earlier headings and indents detail rows one step deeper than the deepest
            // heading.
            if(sGroupColumns != null) ResetData(SpaceCount * (sGroupColumns.Length + 1));
            dtDistinctData = null;
            AddGroupName(0, DistinctData);
            return dtData;
        }
        /// <summary>
        /// Sort datatable (call Group() method and not save result) and call Select() method to Sort().
        /// </summary>
        /// <returns>The result of sort.</returns>
        public DataTable Sort()
        {
            return Sort(SortExpression);
        }

        /// <summary>
        /// Sort datatable (call Group() method and not save result) and call Select() method to Sort().
        /// </summary>
        /// <param name="sort">Sort expression likes "OrderCode,OrderDate DESC"</param>
        public DataTable Sort(string sort)
        {
            // With no sort expression, the grouped dtData itself is returned, not a copy.
            if(sort == null || sort == "") return Group();

            DataTable dtTemp = Group();

            if (dtTemp == null) return null;
            var result = dtTemp.Select("", sort);
            // CopyToDataTable throws on an empty sequence, so no rows yields null instead.
            if (result.Any()) return result.CopyToDataTable();
            
            return null;
        }
    }
}
