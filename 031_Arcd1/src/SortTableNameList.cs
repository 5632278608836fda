/*
 * Maps a group code to a display name for the current language, using a lookup DataTable whose
 * code and name columns are named through properties. GetName scans the rows and returns the name
 * from NameColumn when M_LAN is "V", otherwise from NameColumn2. When no row matches, it returns
 * either the code itself or an "ungrouped" placeholder.
 */
using System;
using System.Data;
using JalroTra;

namespace Arcd1
{
    class SortTableNameList
    {
        #region Member Variable

        private DataTable dtData;
        private string sCodeColumn, sNameColumn, sNameColumn2;

        #endregion

        #region Constructor & Destructor

        public SortTableNameList() { }
        public SortTableNameList(DataTable data)
        {
            Data = data;
        }

        #endregion

        #region Property

        /// <summary>
        /// Gets or sets the data of name list.
        /// </summary>
        public DataTable Data { get { return dtData; } set { dtData = value; } }
        /// <summary>
        /// Gets or sets the code column name.
        /// </summary>
        public string CodeColumn { get { return sCodeColumn; } set { sCodeColumn = value; } }
        /// <summary>
        /// Gets or sets the name column name language Vietnamese for translate
        /// </summary>
        public string NameColumn { get { return sNameColumn; } set { sNameColumn = value; } }
        /// <summary>
        /// Gets or sets the name column name language English for translate
        /// </summary>
        public string NameColumn2 { get { return sNameColumn2; } set { sNameColumn2 = value; } }

        #endregion

        #region Private Method

        /// <summary>
        /// Matches column names exactly and case-sensitively. Returns false when there is no table
        /// or the name is null or empty.
        /// </summary>
        private bool IsColumnName(string columnName)
        {
            if (dtData == null || string.IsNullOrEmpty(columnName)) return false;
            for (int i = 0; i < dtData.Columns.Count; i++)
                if (dtData.Columns[i].ColumnName == columnName) return true;
            return false;

        }

        #endregion

        public string GetName(string code)
        {
            // When the table or column names are not set up, a readable error text is returned in
            // place of a name, so callers always get a string.
            if (!IsColumnName(CodeColumn) || !IsColumnName(NameColumn))
            {
                if (StartupBase.M_LAN == "V")
                    return string.Format("<<Không tìm thấy cột {0}>>", CodeColumn);
                else
                    return string.Format("<<Invalid column name {0}>>", CodeColumn);
            }

            DataRow row;
            for (int i = 0; i < dtData.Rows.Count; i++)
            {
                row = dtData.Rows[i];
                // Compares the text of each cell with the code, and the first matching row wins.
                if (row[CodeColumn].ToString() == code)
                {
                    if (StartupBase.M_LAN == "V")
                        return row[NameColumn].ToString();
                    else
                        return row[NameColumn2].ToString();
                }
            }
            // An unmatched code such as "131" is shown as "131". A blank or all-space code gets
            // the ungrouped placeholder in the current language.
            if (code.Trim().Length != 0)
                return code;
            if (StartupBase.M_LAN == "V")
                return "<<Không phân nhóm>>";
            return "<<Ungroup>>";
        }
    }
}
