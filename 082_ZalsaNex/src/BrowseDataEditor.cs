/*
 * Keeps a copy of a grid row's values when the row becomes current so they can be compared with
 * the row's values when it stops being current. OnActive takes the snapshot, or clears it for
 * deleted or detached rows, and OnDeActive reads the row again and stops early when nothing
 * differs. The table name and key names are kept in public properties.
 */
using System;
using System.Linq;
using System.Data;
using SmErrorLib;

namespace ZalsaNex
{
    public class BrowseDataEditor
    {
        public string TableName { get; set; }
        public object[] OldValue { get; set; }
        public string[] FieldKeyList { get; set; }

        public BrowseDataEditor(string tablename, string fieldkey)
        {
            TableName = tablename;
            // A value such as "Id;Code" gives two key names, and a value with no semicolon gives a
            // one-element array.
            FieldKeyList = fieldkey.Split(';');
        }

        public void OnActive(DataRowView r)
        {
            if (r == null) return;
            try
            {
                DataRowState rs = r.Row.RowState;
                if (rs == DataRowState.Deleted || rs == DataRowState.Detached)
                {
                    // A deleted or detached row has no current values that can be read, so the
                    // snapshot is dropped.
                    OldValue = null;
                }
                else
                {
                    object[] v = r.Row.ItemArray;
                    // The buffer is allocated on first use and then refilled by copy on later
                    // activations.
                    if (OldValue == null) OldValue = new object[v.Length];
                    System.Array.Copy(v, OldValue, v.Length);
                }
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
            }
        }

        public void OnDeActive(DataRowView r)
        {
            if (r == null) return;
            try
            {
                DataRowState rs = r.Row.RowState;
                if (rs == DataRowState.Deleted || rs == DataRowState.Detached) return;
                object[] newvalue = r.Row.ItemArray;
                // SequenceEqual compares element by element with each value's Equals, so a row
                // whose values all match the snapshot returns here.
                if (newvalue.SequenceEqual(OldValue)) return;
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
            }
        }
        private void Update(object[] oldvalues, object[] newvalues, DataTable tbl)
        {
        }

    }
}
