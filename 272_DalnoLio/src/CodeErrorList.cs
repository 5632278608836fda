/*
 * Gathers error codes per grid column and formats them for display. AddErrorCode finds or creates
 * the single entry for a column name (exact, case-sensitive match) and appends codes, keeping
 * duplicates. Merge feeds another list's entries through the same path. GetErrorCode turns each
 * entry into "label: codes" using the first field layout of the grid given to the constructor.
 */
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace DalnoLio
{
    /// <summary>
    /// Save Code Error in each Records
    /// </summary>
    internal sealed class CodeErrorList
    {
        /// <summary>
        /// Holds one column's codes in the order they were added, duplicates included. Duplicates
        /// are removed only when formatting.
        /// </summary>
        private class ErrorCode
        {
            public String ColumnName { get; set; }
            public List<String> Codes = new List<string>();
            public ErrorCode(String colname)
            {
                ColumnName = colname;
            }
            public void Add(String code)
            {
                Codes.Add(code);
            }

            public void Add(String[] codes)
            {
                Codes.AddRange(codes);
            }
        }
        public BasicGridView DataGrid { get; private set; }
        /// <summary>
        /// Entries stay in the order their columns were first reported, and GetErrorCode returns
        /// them in that order.
        /// </summary>
        List<ErrorCode> ErrCodelist = new List<ErrorCode>();

        public CodeErrorList(BasicGridView grd)
        {
            DataGrid = grd;
        }

        /// <summary>
        /// return data is empty or not
        /// </summary>
        public bool HasError { get { return ErrCodelist.Count > 0; } }

        

        /// <summary>
        /// A column "ma_vt" labelled "Item" with codes E1, E2, E1 gives "Item: E1,E2". Each stored
        /// column name has to exist among the fields of FieldLayouts[0].
        /// </summary>
        internal string[] GetErrorCode()
        {
            var err = ErrCodelist.Select(x =>
                {
                    var fl = DataGrid.FieldLayouts[0].Fields[x.ColumnName];
                    return string.Format("{0}: {1}", fl.Label, string.Join(",", x.Codes.Distinct().ToArray()));
                }).ToArray();
            return err;
        }
        public void AddErrorCode(String columnname, String value)
        {

            ErrorCode err = ErrCodelist.FirstOrDefault(x => x.ColumnName == columnname);
            if (err == null)
            {
                err = new ErrorCode(columnname);
                ErrCodelist.Add(err);
            }
            err.Add(value);
        }

        /// <summary>
        /// An empty array still creates the column's entry, so HasError becomes true even with no
        /// codes.
        /// </summary>
        public void AddErrorCode(String columnname, String[] values)
        {
            ErrorCode err = ErrCodelist.FirstOrDefault(x => x.ColumnName == columnname);
            if (err == null)
            {
                err = new ErrorCode(columnname);
                ErrCodelist.Add(err);
            }
            err.Add(values);
        }

        /// <summary>
        /// Merge list error
        /// </summary>
        /// <param name="other"></param>
        internal void Merge(CodeErrorList other)
        {
            // A null list is ignored. Codes from the other list are appended to matching columns
            // or start new entries.
            if (other == null) return;
            foreach (var err in other.ErrCodelist)
                AddErrorCode(err.ColumnName, err.Codes.ToArray());
            
        }
    }
}
