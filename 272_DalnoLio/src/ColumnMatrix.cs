/*
 * Holds the values pasted into one grid field, in row order, each wrapped as a DataPastedValue
 * with the field and its row offset. VerifyColumnType records whether the field's editor on a
 * given record is a ControlHostEditor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using DalnoLio.ControlLib;

namespace DalnoLio
{
    internal sealed class ColumnMatrix : IEnumerable<DataPastedValue>
    {
        public string FieldName { get; private set; }   // 어떤 필드인가
        public Field Field { get; private set; }
        public bool IsAutoCompleteTextBox { get; set; } // 붙여녛기하려는 곳이 AutoCOmplete 컨트롤인가
        /// <summary>
        /// Kept in insertion order; PasteIn adds them row by row, so the order matches the
        /// clipboard lines.
        /// </summary>
        private List<DataPastedValue> items = new List<DataPastedValue>();

        public ColumnMatrix(string fieldname, Field field)
        {
            this.FieldName = fieldname;
            this.Field = field;
        }

        /// <summary>
        /// Leaves Field null, so values added later carry a null field.
        /// </summary>
        public ColumnMatrix(string fieldname)
        {
            this.FieldName = fieldname;
        }


        /// <summary>
        /// Returns null instead of throwing for an out-of-range index.
        /// </summary>
        internal DataPastedValue this[int index]
        {
            get
            {
                if (index < 0 || index >= items.Count) return null;
                return items[index];
            }
        }

        public void Add(int line, object value)
        {
            items.Add(new DataPastedValue(Field, line, value));
        }



        public IEnumerator<DataPastedValue> GetEnumerator()
        {
            foreach (DataPastedValue item in items) yield return item;
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (DataPastedValue item in items) yield return item;
        }


        /// <summary>
        /// Sets the flag only when a presenter and editor exist for the cell; otherwise it keeps
        /// its previous value, which is false by default.
        /// </summary>
        internal void VerifyColumnType(DataRecord rec)
        {
            Cell cell = rec.Cells[Field];
            CellValuePresenter preseneter = CellValuePresenter.FromCell(cell);
            if (preseneter == null || preseneter.Editor == null) return;
            IsAutoCompleteTextBox = preseneter.Editor is ControlHostEditor;
            
        }
    }
}
