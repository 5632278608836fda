// Stand-in for the Infragistics WPF DataPresenter library (InfragisticsWPF3.DataPresenter.v10.2),
// written for this project because the library is not available here.
// Event argument types of the grid events (raised as plain CLR events with EventHandler<T>).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;

namespace Infragistics.Windows.DataPresenter.Events
{
    public class CellActivatedEventArgs : RoutedEventArgs
    {
        public CellActivatedEventArgs(Cell cell) { Cell = cell; }
        public Cell Cell { get; }
    }

    public class CellActivatingEventArgs : RoutedEventArgs
    {
        public CellActivatingEventArgs(Cell cell) { Cell = cell; }
        public Cell Cell { get; }
        public bool Cancel { get; set; }
    }

    public class CellDeactivatingEventArgs : RoutedEventArgs
    {
        public CellDeactivatingEventArgs(Cell cell) { Cell = cell; }
        public Cell Cell { get; }
        public bool Cancel { get; set; }
    }

    public class CellChangedEventArgs : RoutedEventArgs
    {
        public CellChangedEventArgs(Cell cell, ValueEditor editor) { Cell = cell; Editor = editor; }
        public Cell Cell { get; }
        public ValueEditor Editor { get; }
    }

    /// <summary>Common base of the edit mode event arguments: the cell and the editor that edits it.</summary>
    public class EditModeEventArgs : RoutedEventArgs
    {
        public EditModeEventArgs(Cell cell, ValueEditor editor) { Cell = cell; Editor = editor; }
        public Cell Cell { get; }
        public ValueEditor Editor { get; }
    }

    public class EditModeStartingEventArgs : EditModeEventArgs
    {
        public EditModeStartingEventArgs(Cell cell, ValueEditor editor) : base(cell, editor) { }
        public bool Cancel { get; set; }
    }

    public class EditModeStartedEventArgs : EditModeEventArgs
    {
        public EditModeStartedEventArgs(Cell cell, ValueEditor editor) : base(cell, editor) { }
    }

    public class EditModeEndedEventArgs : EditModeEventArgs
    {
        public EditModeEndedEventArgs(Cell cell, ValueEditor editor, bool changesAccepted) : base(cell, editor) { ChangesAccepted = changesAccepted; }

        public EditModeEndedEventArgs(Cell cell, ValueEditor editor, bool changesAccepted, EditModeEndingReason reason)
            : this(cell, editor, changesAccepted) { Reason = reason; }

        public bool ChangesAccepted { get; }
        public EditModeEndingReason Reason { get; }
    }

    public class FieldLayoutInitializedEventArgs : RoutedEventArgs
    {
        public FieldLayoutInitializedEventArgs(FieldLayout fieldLayout) { FieldLayout = fieldLayout; }
        public FieldLayout FieldLayout { get; }
    }

    public class GroupedEventArgs : RoutedEventArgs
    {
        public GroupedEventArgs(FieldSortDescription[] groups) { Groups = groups ?? new FieldSortDescription[0]; }
        public FieldSortDescription[] Groups { get; }
    }

    public class RecordActivatingEventArgs : RoutedEventArgs
    {
        public RecordActivatingEventArgs(Record record) { Record = record; }
        public Record Record { get; }
        public bool Cancel { get; set; }
    }

    public class RecordActivatedEventArgs : RoutedEventArgs
    {
        public RecordActivatedEventArgs(Record record) { Record = record; }
        public Record Record { get; }
    }

    public class RecordDeactivatingEventArgs : RoutedEventArgs
    {
        public RecordDeactivatingEventArgs(DataRecord record) { Record = record; }
        public DataRecord Record { get; }
        public bool Cancel { get; set; }
    }

    public class RecordAddedEventArgs : RoutedEventArgs
    {
        public RecordAddedEventArgs(Record record) { Record = record; }
        public Record Record { get; }
    }

    public class RecordUpdatedEventArgs : RoutedEventArgs
    {
        public RecordUpdatedEventArgs(Record record) { Record = record; }
        public Record Record { get; }
    }

    public class RecordFilterChangedEventArgs : RoutedEventArgs
    {
        public RecordFilterChangedEventArgs(RecordFilter recordFilter) { RecordFilter = recordFilter; }
        public RecordFilter RecordFilter { get; }
    }

    public class RecordFilterDropDownOpeningEventArgs : RoutedEventArgs
    {
        public RecordFilterDropDownOpeningEventArgs(Field field) { Field = field; }
        public Field Field { get; }
        public bool Cancel { get; set; }
    }

    public class RecordFilterDropDownPopulatingEventArgs : RoutedEventArgs
    {
        public RecordFilterDropDownPopulatingEventArgs(Field field, IList<FilterDropDownItem> items)
        {
            Field = field;
            DropDownItems = new ObservableCollection<FilterDropDownItem>(items ?? new FilterDropDownItem[0]);
        }

        public Field Field { get; }
        public ObservableCollection<FilterDropDownItem> DropDownItems { get; }
    }

    public class RecordsDeletingEventArgs : RoutedEventArgs
    {
        public RecordsDeletingEventArgs(IList<DataRecord> records)
        {
            Records = new ReadOnlyCollection<DataRecord>(records);
            DisplayPromptMessage = true;
        }

        public ReadOnlyCollection<DataRecord> Records { get; }
        public bool DisplayPromptMessage { get; set; }
        public bool Cancel { get; set; }
    }

    public class RecordsDeletedEventArgs : RoutedEventArgs
    {
    }

    public class RecordsInViewChangedEventArgs : RoutedEventArgs
    {
    }

    public class SelectedItemsChangedEventArgs : RoutedEventArgs
    {
        public SelectedItemsChangedEventArgs(System.Type type) { Type = type; }
        /// <summary>Kind of item whose selection changed (typeof(Record), typeof(Cell) or typeof(Field)).</summary>
        public System.Type Type { get; }
    }

    public class SortingEventArgs : RoutedEventArgs
    {
        public SortingEventArgs(Field field, FieldSortDescription sortDescription) { Field = field; SortDescription = sortDescription; }
        public Field Field { get; }
        public FieldSortDescription SortDescription { get; }
        public bool Cancel { get; set; }
    }

    public class SortedEventArgs : RoutedEventArgs
    {
        public SortedEventArgs(Field field, FieldSortDescription sortDescription) { Field = field; SortDescription = sortDescription; }
        public Field Field { get; }
        public FieldSortDescription SortDescription { get; }
    }

    public class SummarySelectionControlClosedEventArgs : RoutedEventArgs
    {
        public SummarySelectionControlClosedEventArgs(Field field, bool summariesChanged) { Field = field; SummariesChanged = summariesChanged; }
        public Field Field { get; }
        public bool SummariesChanged { get; }
    }
}
