using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using DalnoLio.ControlLib;

namespace DalnoLio
{
    /// <summary>
    /// The v4 entry grid (twin of JalroTra.DataGridView). Tag set to the boolean true (the default
    /// when Tag is neither set nor bound) makes it an entry grid: an empty grid asks its owner for a
    /// first row when it gets focus, and Enter or Tab on the last editable cell of the last row asks
    /// for the next one.
    /// </summary>
    public class DataGridView : BasicGridView
    {
        public delegate bool AddNewRecordHandle(object sender, EditModeEndedEventArgs e);
        public delegate void PreEditModeEnded(object sender, EditModeEndedEventArgs e);
        public delegate void RecordsDeleteHandle(object sender, RecordsDeletedEventArgs e);

        /// <summary>Asks the owner to add a row; it returns true when it did.</summary>
        public event AddNewRecordHandle AddNewRecord;
        /// <summary>Raised when a cell leaves edit mode, before EditModeEnded.</summary>
        public event PreEditModeEnded PreviewEditModeEnded;
        /// <summary>Raised after records were deleted from the grid.</summary>
        public event RecordsDeleteHandle RecordDelete;
        /// <summary>
        /// Raised when Enter or Tab on the last editable cell of the last row finds no next cell:
        /// the grid takes no new row (not an entry grid, no AddNewRecord, or the owner added none).
        /// The pending edit is accepted first; the owner moves the focus on.
        /// </summary>
        public event EventHandler CellStopMoved;

        public static readonly DependencyProperty LanProperty = DependencyProperty.Register("Lan", typeof(string), typeof(DataGridView), new UIPropertyMetadata("V"));

        /// <summary>Language of the grid: "V" Vietnamese (default), "E" English.</summary>
        public string Lan
        {
            get { return (string)GetValue(LanProperty); }
            set { SetValue(LanProperty, value); }
        }

        public DataGridView()
        {
            Loaded += DataGridView_Loaded;
        }

        private bool IsEntryGrid
        {
            get { return Tag is bool && (bool)Tag; }
        }

        private void DataGridView_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            // Tag defaults to true only when it is neither set nor bound, so a binding keeps control.
            if (Tag == null && BindingOperations.GetBinding(this, TagProperty) == null)
                Tag = true;
        }

        protected override void OnEditModeEnded(EditModeEndedEventArgs args)
        {
            if (PreviewEditModeEnded != null)
                PreviewEditModeEnded(this, args);
            base.OnEditModeEnded(args);
        }

        protected override void OnRecordsDeleted(RecordsDeletedEventArgs args)
        {
            base.OnRecordsDeleted(args);
            if (RecordDelete != null)
                RecordDelete(this, args);
        }

        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnPreviewGotKeyboardFocus(e);
            // Focus coming from outside an empty entry grid asks the owner for a first row.
            if (Records.Count == 0 && IsEntryGrid && AddNewRecord != null
                && !ControlFunction.IsRelated(this, e.OldFocus as DependencyObject))
                AddNewRecord(this, null);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if ((e.Key == Key.Enter || e.Key == Key.Tab) && Keyboard.Modifiers == ModifierKeys.None
                && IsEntryGrid && AddNewRecord != null && IsOnLastEditableCell())
            {
                DataRecord last = ActiveCell.Record;
                ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                int index = last.Index;
                bool added = AddNewRecord(this, null);
                if (added && index >= 0 && index + 1 < Records.Count)
                {
                    DataRecord next = Records[index + 1] as DataRecord;
                    Field first = next == null ? null : EditableFields().FirstOrDefault();
                    if (first != null) ActiveCell = next.Cells[first];
                }
                else if (!added && CellStopMoved != null)
                    CellStopMoved(this, EventArgs.Empty);
                e.Handled = true;
                return;
            }
            if ((e.Key == Key.Enter || e.Key == Key.Tab) && Keyboard.Modifiers == ModifierKeys.None
                && CellStopMoved != null && IsOnLastEditableCell())
            {
                ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                CellStopMoved(this, EventArgs.Empty);
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }

        private System.Collections.Generic.IEnumerable<Field> EditableFields()
        {
            if (FieldLayouts.Count == 0) return Enumerable.Empty<Field>();
            return FieldLayouts[0].Fields.Where(f => f.Visibility == Visibility.Visible && f.AllowEditResolved);
        }

        private bool IsOnLastEditableCell()
        {
            Cell cell = ActiveCell;
            if (cell == null || cell.Record == null || Records.Count == 0) return false;
            if (cell.Record.Index != Records.Count - 1) return false;
            Field lastField = EditableFields().LastOrDefault();
            return lastField != null && cell.Field == lastField;
        }

        /// <summary>
        /// Appends a row to the bound view and returns its record; null when the source takes no
        /// new row or the row does not show in the grid.
        /// </summary>
        public DataRecord NewRecord()
        {
            object item = null;
            DataView view = DataSource as DataView;
            try
            {
                if (view != null)
                {
                    if (!view.AllowNew) return null;
                    DataRowView rowView = view.AddNew();
                    rowView.EndEdit();
                    item = rowView.Row;
                }
                else
                {
                    IBindingList list = DataSource as IBindingList;
                    if (list == null || !list.AllowNew) return null;
                    item = list.AddNew();
                    ICancelAddNew pending = list as ICancelAddNew;
                    if (pending != null) pending.EndNew(list.IndexOf(item));
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
                return null;
            }
            if (item == null) return null;
            DataRecord record = Records.OfType<DataRecord>().FirstOrDefault(r =>
                r.DataItem == item || (r.DataItem is DataRowView && ((DataRowView)r.DataItem).Row == item));
            if (record == null)
            {
                // Filtered out of the view: the row is taken back.
                DataRow row = item as DataRow;
                if (row != null) row.Delete();
                else ((IBindingList)DataSource).Remove(item);
            }
            return record;
        }
    }
}
