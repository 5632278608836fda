// Stand-in for the Infragistics WPF DataPresenter library (InfragisticsWPF3.DataPresenter.v10.2),
// written for this project because the library is not available here.
// Element types of the grid. The stand-in draws no rows, so only CellValuePresenter objects are created
// (on request, one per cell, holding the editor used in edit mode); the other presenters exist as types
// for styles and casts, and FromRecord finds none.
using System;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>Base of the elements that show one value of a data record.</summary>
    public class DataItemPresenter : ValuePresenter
    {
        public Field Field { get; internal set; }
        public DataRecord Record { get; internal set; }
        public DataPresenterBase DataPresenter { get; internal set; }
    }

    /// <summary>Shows one cell and holds the editor that edits it.</summary>
    public class CellValuePresenter : DataItemPresenter
    {
        public Cell Cell { get; private set; }

        /// <summary>The presenter of the cell, created on first request with the editor of the field
        /// (FieldSettings.EditorType, else XamTextEditor; filter cells use XamComboEditor).</summary>
        public static CellValuePresenter FromCell(Cell cell)
        {
            if (cell == null) return null;
            if (cell.Presenter == null)
            {
                var p = cell is FilterCell ? new FilterCellValuePresenter() : new CellValuePresenter();
                p.Init(cell);
                cell.Presenter = p;
            }
            return cell.Presenter;
        }

        private void Init(Cell cell)
        {
            Cell = cell;
            Field = cell.Field;
            Record = cell.Record;
            DataPresenter = cell.DataPresenter;
            DataContext = cell.RecordBase;
            var style = Field.ResolveRef(s => s.CellValuePresenterStyle);
            if (style != null && (style.TargetType == null || style.TargetType.IsAssignableFrom(GetType()))) Style = style;

            Type editorType = cell is FilterCell ? typeof(XamComboEditor) : Field.ResolveRef(s => s.EditorType) ?? typeof(XamTextEditor);
            var editor = (typeof(ValueEditor).IsAssignableFrom(editorType) ? Activator.CreateInstance(editorType) as ValueEditor : null) ?? new XamTextEditor();
            editorType = editor.GetType();
            var editorStyle = cell is FilterCell ? null : cell.EditorStyle ?? Field.ResolveRef(s => s.EditorStyle);
            if (editorStyle != null && (editorStyle.TargetType == null || editorStyle.TargetType.IsAssignableFrom(editorType))) editor.Style = editorStyle;
            var editAs = Field.ResolveRef(s => s.EditAsType);
            if (editAs != null) editor.ValueType = editAs;
            if (!(cell is FilterCell) && !Field.AllowEditResolved) editor.IsReadOnly = true;
            editor.Value = cell.Value;
            Editor = editor;
        }

        /// <summary>The value of the cell.</summary>
        public object Value
        {
            get { return Cell.Value; }
            set { Cell.Value = value; }
        }

        public bool IsInEditMode { get { return Cell.IsInEditMode; } }

        /// <summary>Activates the cell and puts it in edit mode; false when the field does not allow editing.</summary>
        public bool StartEditMode()
        {
            var dp = Cell.DataPresenter;
            if (dp == null) return false;
            dp.ActiveCell = Cell;
            return dp.StartEditModeCore(Cell);
        }

        internal void LoadEditorValue() { if (Editor != null) Editor.Value = Cell.Value; }

        internal void StoreEditorValue()
        {
            if (Editor == null) return;
            var v = Editor.Value;
            if (!Equals(v, Cell.Value)) Cell.Value = v;
        }
    }

    /// <summary>Presenter of a cell of the filter row; Operator is the comparison the typed operand is used with.</summary>
    public class FilterCellValuePresenter : CellValuePresenter
    {
        private ComparisonOperator? op;

        public ComparisonOperator? Operator
        {
            get { return op ?? (Field == null ? null : Field.ResolveNullable(s => s.FilterOperatorDefaultValue)) ?? ComparisonOperator.Equals; }
            set { op = value; }
        }
    }

    public class LabelPresenter : ContentControl
    {
        public Field Field { get; internal set; }
    }

    public class RecordPresenter : Control
    {
        public Record Record { get; internal set; }

        /// <summary>The element that shows the record, or null when the record is not shown (always, in this stand-in that draws no rows).</summary>
        public static RecordPresenter FromRecord(Record record) { return null; }
    }

    public class DataRecordPresenter : RecordPresenter
    {
        public new DataRecord Record { get { return base.Record as DataRecord; } }
        public DataRecord DataRecord { get { return base.Record as DataRecord; } }
    }

    public class SummaryRecordPresenter : RecordPresenter
    {
        public new SummaryRecord Record { get { return base.Record as SummaryRecord; } }
    }

    public class DataRecordCellArea : Control
    {
    }

    public class HeaderLabelArea : Control
    {
        public FieldLayout FieldLayout { get; internal set; }
    }

    public class HeaderPrefixArea : Control
    {
    }

    public class RecordSelector : Control
    {
        public Record Record { get; internal set; }
    }
}
