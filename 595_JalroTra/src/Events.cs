using System;
using System.Linq;
using Infragistics.Windows.DataPresenter;

namespace JalroTra
{
    /// <summary>
    /// Arguments for pasting one cell. A handler that has done the paste sets Handled.
    /// </summary>
    public sealed class PasteCellValueArgs : EventArgs
    {
        public bool Handled { get; set; }
        public BasicGridView DataGrid { get; private set; }
        public Field Field { get; private set; }
        public Cell Cell { get; private set; }
        public object Value { get; private set; }

        public PasteCellValueArgs(BasicGridView grd, Field field, Cell cell, object value)
        {
            Handled = false;
            DataGrid = grd;
            Field = field;
            Cell = cell;
            Value = value;
        }
    }

    /// <summary>
    /// Arguments for pasting one clipboard line into the record at RecordIndex (which may be past
    /// the last record). Values may cover only some fields. A window that has written the line
    /// itself sets Handled; codes it rejects go to AddErrorCode and are shown after the paste.
    /// </summary>
    public sealed class PasteLineArgs : EventArgs
    {
        public bool Handled { get; set; }
        public BasicGridView DataGrid { get; private set; }
        public DataPastedValue[] Values { get; private set; }
        public int RecordIndex { get; private set; }

        internal CodeErrorList ErrCodelist;

        public PasteLineArgs(BasicGridView grd, int recno, DataPastedValue[] values)
        {
            Handled = false;
            DataGrid = grd;
            RecordIndex = recno;
            Values = values;
            ErrCodelist = new CodeErrorList(grd);
        }

        public void AddErrorCode(string columnname, string value)
        {
            ErrCodelist.AddErrorCode(columnname, value);
        }

        public void AddErrorCode(string columnname, string[] values)
        {
            ErrCodelist.AddErrorCode(columnname, values);
        }

        /// <summary>
        /// The value about to be pasted into the field (matched by exact name), or null when the
        /// line does not paste it.
        /// </summary>
        public object GetValue(string fieldname)
        {
            DataPastedValue r = Values.FirstOrDefault(x => x.Field != null && x.Field.Name == fieldname);
            return r == null ? null : r.Value;
        }
    }

    /// <summary>
    /// One value to paste: the target field, the clipboard line (0 = the line pasted into the
    /// active record) and the value, already converted to the column's type.
    /// </summary>
    public sealed class DataPastedValue
    {
        public Field Field { get; set; }
        public int Line { get; set; }
        public object Value { get; set; }

        public DataPastedValue(Field field, int line, object value)
        {
            Field = field;
            Line = line;
            Value = value;
        }
    }
}
