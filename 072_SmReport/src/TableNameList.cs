using System.Data;

namespace SmReport
{
    /// <summary>
    /// Class
    /// </summary>
    public class TableNameList : ITableNameList
    {
        /// <summary>
        /// data(DataTable)
        /// </summary>
        private DataTable _data;
        /// <summary>
        /// codeColumn(string)
        /// </summary>
        private string _codeColumn;
        /// <summary>
        /// nameColumn(string)
        /// </summary>
        private string _nameColumn;
        #region Constructor
        /// <summary>
        /// Construct TableNameList class
        /// </summary>
        public TableNameList() { }
        /// <summary>
        /// Construct TableNameList class
        /// </summary>
        /// <param name="data"></param>
        public TableNameList(DataTable data)
        {
            this.Data = data;
        }
        #endregion
        /// <summary>
        /// Sets data
        /// </summary>
        public DataTable Data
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
        /// Sets codeColumn
        /// </summary>
        public string CodeColumn
        {
            get
            {
                return this._codeColumn;
            }
            set
            {
                this._codeColumn = value;
            }
        }
        /// <summary>
        /// Sets NameColumn
        /// </summary>
        public string NameColumn
        {
            get
            {
                return this._nameColumn;
            }
            set
            {
                this._nameColumn = value;
            }
        }
        /// <summary>
        /// Determines whether the given column is available.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <returns></returns>
        private bool IsColumnName(string columnName)
        {
            // Returns false without a table or a name, so GetName reports the problem instead of
            // throwing. The name comparison is ordinal and case-sensitive.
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
        /// Get name of the given code.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns></returns>
        public string GetName(string code)
        {
            // Both columns must exist. Otherwise a marker string is returned, never null or an
            // exception.
            if (!IsColumnName(this.CodeColumn) || !IsColumnName(this.NameColumn))
                return "<<Invalid column name>>";
            else
            {
                DataRow row;
                // The first row whose code text matches wins, so a duplicate code resolves to the
                // earliest row. Codes compare as ToString text, so a DBNull code matches only an
                // empty string.
                for (int i = 0; i < this._data.Rows.Count; i++)
                {
                    row = this._data.Rows[i];
                    if (row[this.CodeColumn].ToString() == code)
                        return row[this.NameColumn].ToString();
                }
                // Returned when no row matches, which includes a null code.
                return "<<Ungroup>>";
            }
        }
    }
}
