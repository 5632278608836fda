// Stand-in for the Infragistics WPF DataPresenter library (InfragisticsWPF3.DataPresenter.v10.2),
// written for this project because the library is not available here.
// The grid: data binding, field layouts, records, activation, selection, edit mode and commands.
// It keeps the data model only; it draws no rows or cells (there is no control template).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter.Events;

namespace Infragistics.Windows.DataPresenter
{
    public class DataPresenterBase : Control
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(IEnumerable), typeof(DataPresenterBase),
            new FrameworkPropertyMetadata(null, (d, e) => ((DataPresenterBase)d).OnDataSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));
        public static readonly DependencyProperty FieldLayoutSettingsProperty = Dp.Reg<DataPresenterBase, FieldLayoutSettings>("FieldLayoutSettings");
        public static readonly DependencyProperty FieldSettingsProperty = Dp.Reg<DataPresenterBase, FieldSettings>("FieldSettings");
        public static readonly DependencyProperty ThemeProperty = Dp.Reg<DataPresenterBase, string>("Theme");
        public static readonly DependencyProperty UpdateModeProperty = DependencyProperty.Register("UpdateMode", typeof(UpdateMode), typeof(DataPresenterBase), new PropertyMetadata(UpdateMode.OnRecordChangeOrLostFocus));
        public static readonly DependencyProperty GroupByAreaLocationProperty = DependencyProperty.Register("GroupByAreaLocation", typeof(GroupByAreaLocation), typeof(DataPresenterBase), new PropertyMetadata(GroupByAreaLocation.AboveDataArea));
        public static readonly DependencyProperty GroupByAreaVisibilityProperty = DependencyProperty.Register("GroupByAreaVisibility", typeof(Visibility), typeof(DataPresenterBase), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty IsGroupByAreaExpandedProperty = Dp.Reg<DataPresenterBase, bool>("IsGroupByAreaExpanded");
        public static readonly DependencyProperty CellContainerGenerationModeProperty = DependencyProperty.Register("CellContainerGenerationMode", typeof(CellContainerGenerationMode), typeof(DataPresenterBase), new PropertyMetadata(CellContainerGenerationMode.Recycle));
        public static readonly DependencyProperty ScrollingModeProperty = DependencyProperty.Register("ScrollingMode", typeof(ScrollingMode), typeof(DataPresenterBase), new PropertyMetadata(ScrollingMode.Immediate));

        private Record activeRecord;
        private Cell activeCell;
        private bool recordsInViewPending;
        private RecordScrollInfo scrollInfo;

        public DataPresenterBase()
        {
            FieldLayouts = new FieldLayoutCollection(this);
            FieldLayouts.CollectionChanged += (s, e) => RecordManager.Invalidate(false);
            RecordManager = new RecordManager(this);
            Records = new RecordCollection(this);
            SelectedItems = new SelectedItemHolder(this);
            ViewableRecords = new ViewableRecordCollection(ViewableRecordsCore);
        }

        public IEnumerable DataSource { get { return (IEnumerable)GetValue(DataSourceProperty); } set { SetValue(DataSourceProperty, value); } }
        public FieldLayoutCollection FieldLayouts { get; }
        public RecordManager RecordManager { get; }
        public RecordCollection Records { get; }
        public SelectedItemHolder SelectedItems { get; }
        public ViewableRecordCollection ViewableRecords { get; }
        public string Theme { get { return (string)GetValue(ThemeProperty); } set { SetValue(ThemeProperty, value); } }
        public UpdateMode UpdateMode { get { return (UpdateMode)GetValue(UpdateModeProperty); } set { SetValue(UpdateModeProperty, value); } }
        public GroupByAreaLocation GroupByAreaLocation { get { return (GroupByAreaLocation)GetValue(GroupByAreaLocationProperty); } set { SetValue(GroupByAreaLocationProperty, value); } }
        public Visibility GroupByAreaVisibility { get { return (Visibility)GetValue(GroupByAreaVisibilityProperty); } set { SetValue(GroupByAreaVisibilityProperty, value); } }
        public bool IsGroupByAreaExpanded { get { return (bool)GetValue(IsGroupByAreaExpandedProperty); } set { SetValue(IsGroupByAreaExpandedProperty, value); } }
        public CellContainerGenerationMode CellContainerGenerationMode { get { return (CellContainerGenerationMode)GetValue(CellContainerGenerationModeProperty); } set { SetValue(CellContainerGenerationModeProperty, value); } }
        public ScrollingMode ScrollingMode { get { return (ScrollingMode)GetValue(ScrollingModeProperty); } set { SetValue(ScrollingModeProperty, value); } }

        public FieldLayoutSettings FieldLayoutSettings
        {
            get
            {
                var s = FieldLayoutSettingsOrNull;
                if (s == null) { s = new FieldLayoutSettings(); SetValue(FieldLayoutSettingsProperty, s); }
                return s;
            }
            set { SetValue(FieldLayoutSettingsProperty, value); }
        }

        public FieldSettings FieldSettings
        {
            get
            {
                var s = FieldSettingsOrNull;
                if (s == null) { s = new FieldSettings(); SetValue(FieldSettingsProperty, s); }
                return s;
            }
            set { SetValue(FieldSettingsProperty, value); }
        }

        internal FieldLayoutSettings FieldLayoutSettingsOrNull { get { return (FieldLayoutSettings)GetValue(FieldLayoutSettingsProperty); } }
        internal FieldSettings FieldSettingsOrNull { get { return (FieldSettings)GetValue(FieldSettingsProperty); } }
        internal FieldLayout DefaultLayoutOrNull { get { return FieldLayouts.Count > 0 ? FieldLayouts[0] : null; } }

        /// <summary>The layout the grid created itself for bound data; it gives way when code or XAML adds its own layout.</summary>
        internal FieldLayout AutoLayout { get; set; }

        /// <summary>The layout the records of the data source use (created when there is none).</summary>
        public FieldLayout DefaultFieldLayout { get { return EnsureLayout(); } }

        /// <summary>Scrolling state of the record area, in records (vertical) and pixels (horizontal).</summary>
        public IScrollInfo ScrollInfo { get { return scrollInfo ?? (scrollInfo = new RecordScrollInfo(this)); } }

        /// <summary>The data item of the active record; setting it activates the record of that item.</summary>
        public object ActiveDataItem
        {
            get { var r = ActiveRecord as DataRecord; return r == null ? null : r.DataItem; }
            set
            {
                if (value == null) { ActiveRecord = null; return; }
                var key = RecordManager.KeyOf(value);
                ActiveRecord = RecordManager.SortedRecords.OfType<DataRecord>().FirstOrDefault(r => Equals(RecordManager.KeyOf(r.DataItem), key));
            }
        }

        #region events

        public event EventHandler<CellActivatedEventArgs> CellActivated;
        public event EventHandler<CellActivatingEventArgs> CellActivating;
        public event EventHandler<CellDeactivatingEventArgs> CellDeactivating;
        public event EventHandler<EditModeStartingEventArgs> EditModeStarting;
        public event EventHandler<EditModeStartedEventArgs> EditModeStarted;
        public event EventHandler<EditModeEndedEventArgs> EditModeEnded;
        public event EventHandler<FieldLayoutInitializedEventArgs> FieldLayoutInitialized;
        public event EventHandler<GroupedEventArgs> Grouped;
        public event EventHandler<RecordActivatingEventArgs> RecordActivating;
        public event EventHandler<RecordActivatedEventArgs> RecordActivated;
        public event EventHandler<RecordDeactivatingEventArgs> RecordDeactivating;
        public event EventHandler<RecordAddedEventArgs> RecordAdded;
        public event EventHandler<RecordUpdatedEventArgs> RecordUpdated;
        public event EventHandler<RecordFilterChangedEventArgs> RecordFilterChanged;
        public event EventHandler<RecordFilterDropDownOpeningEventArgs> RecordFilterDropDownOpening;
        public event EventHandler<RecordFilterDropDownPopulatingEventArgs> RecordFilterDropDownPopulating;
        public event EventHandler<RecordsDeletingEventArgs> RecordsDeleting;
        public event EventHandler<RecordsDeletedEventArgs> RecordsDeleted;
        public event EventHandler<RecordsInViewChangedEventArgs> RecordsInViewChanged;
        public event EventHandler<SelectedItemsChangedEventArgs> SelectedItemsChanged;
        public event EventHandler<SortingEventArgs> Sorting;
        public event EventHandler<SortedEventArgs> Sorted;
        public event EventHandler<SummarySelectionControlClosedEventArgs> SummarySelectionControlClosed;

        protected virtual void OnCellActivated(CellActivatedEventArgs args) { Raise(CellActivated, args); }
        protected virtual void OnCellActivating(CellActivatingEventArgs args) { Raise(CellActivating, args); }
        protected virtual void OnCellDeactivating(CellDeactivatingEventArgs args) { Raise(CellDeactivating, args); }
        protected virtual void OnEditModeStarting(EditModeStartingEventArgs args) { Raise(EditModeStarting, args); }
        protected virtual void OnEditModeStarted(EditModeStartedEventArgs args) { Raise(EditModeStarted, args); }
        protected virtual void OnEditModeEnded(EditModeEndedEventArgs args) { Raise(EditModeEnded, args); }
        protected virtual void OnFieldLayoutInitialized(FieldLayoutInitializedEventArgs args) { Raise(FieldLayoutInitialized, args); }
        protected virtual void OnGrouped(GroupedEventArgs args) { Raise(Grouped, args); }
        protected virtual void OnRecordActivating(RecordActivatingEventArgs args) { Raise(RecordActivating, args); }
        protected virtual void OnRecordActivated(RecordActivatedEventArgs args) { Raise(RecordActivated, args); }
        protected virtual void OnRecordDeactivating(RecordDeactivatingEventArgs args) { Raise(RecordDeactivating, args); }
        protected virtual void OnRecordAdded(RecordAddedEventArgs args) { Raise(RecordAdded, args); }
        protected virtual void OnRecordUpdated(RecordUpdatedEventArgs args) { Raise(RecordUpdated, args); }
        protected virtual void OnRecordFilterChanged(RecordFilterChangedEventArgs args) { Raise(RecordFilterChanged, args); }
        protected virtual void OnRecordFilterDropDownOpening(RecordFilterDropDownOpeningEventArgs args) { Raise(RecordFilterDropDownOpening, args); }
        protected virtual void OnRecordFilterDropDownPopulating(RecordFilterDropDownPopulatingEventArgs args) { Raise(RecordFilterDropDownPopulating, args); }
        protected virtual void OnRecordsDeleting(RecordsDeletingEventArgs args) { Raise(RecordsDeleting, args); }
        protected virtual void OnRecordsDeleted(RecordsDeletedEventArgs args) { Raise(RecordsDeleted, args); }
        protected virtual void OnRecordsInViewChanged(RecordsInViewChangedEventArgs args) { Raise(RecordsInViewChanged, args); }
        protected virtual void OnSelectedItemsChanged(SelectedItemsChangedEventArgs args) { Raise(SelectedItemsChanged, args); }
        protected virtual void OnSorting(SortingEventArgs args) { Raise(Sorting, args); }
        protected virtual void OnSorted(SortedEventArgs args) { Raise(Sorted, args); }
        protected virtual void OnSummarySelectionControlClosed(SummarySelectionControlClosedEventArgs args) { Raise(SummarySelectionControlClosed, args); }

        private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null) handler(this, args);
        }

        internal void RaiseRecordUpdated(DataRecord record) { OnRecordUpdated(new RecordUpdatedEventArgs(record)); }
        internal void RaiseSelectedItemsChanged(Type type) { OnSelectedItemsChanged(new SelectedItemsChangedEventArgs(type)); }

        internal void OnRecordFiltersChanged(FieldLayout layout)
        {
            RecordManager.Invalidate(true);
            ScheduleRecordsInViewChanged();
        }

        internal void RaiseRecordFilterChanged(RecordFilter filter) { OnRecordFilterChanged(new RecordFilterChangedEventArgs(filter)); }

        /// <summary>Raises RecordsInViewChanged once, after the current work, for any number of changes.</summary>
        internal void ScheduleRecordsInViewChanged()
        {
            if (recordsInViewPending) return;
            recordsInViewPending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                recordsInViewPending = false;
                ViewableRecords.RaiseReset();
                OnRecordsInViewChanged(new RecordsInViewChangedEventArgs());
            }));
        }

        #endregion

        #region data source and layouts

        private void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            EndEditModeCore(false);
            SetActive(null, null);
            SelectedItems.ClearAll();
            RecordManager.SetSource(newValue);
            if (newValue != null) EnsureLayout();
            Records.RaiseReset();
            ScheduleRecordsInViewChanged();
        }

        /// <summary>
        /// Returns the first field layout, creating it when there is none. When data is bound, the layout gets a
        /// field for every column/property of the items (unless AutoGenerateFields is false), the fields take the
        /// data types of the columns, and FieldLayoutInitialized is raised once for the layout, after the current work.
        /// </summary>
        internal FieldLayout EnsureLayout()
        {
            if (FieldLayouts.Count == 0) { AutoLayout = new FieldLayout(); FieldLayouts.Add(AutoLayout); }
            var layout = FieldLayouts[0];
            var columns = RecordManager.DescribeColumns();
            if (columns == null) return layout;
            using (RecordManager.Suspend())
            {
                if (layout.AutoGenerateFieldsResolved)
                    foreach (var col in columns)
                        if (layout.Fields[col.Key] == null) layout.Fields.Add(new Field(col.Key, col.Key) { DataType = col.Value });
                foreach (var f in layout.Fields)
                {
                    Type t;
                    if (f.ReadLocalValue(Field.DataTypeProperty) == DependencyProperty.UnsetValue && columns.TryGetValue(f.Name ?? string.Empty, out t)) f.DataType = t;
                }
            }
            if (!layout.IsInitialized && !layout.InitializedEventPending)
            {
                layout.InitializedEventPending = true;
                Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                {
                    layout.InitializedEventPending = false;
                    if (layout.IsInitialized || layout.DataPresenter != this) return;
                    layout.IsInitialized = true;
                    OnFieldLayoutInitialized(new FieldLayoutInitializedEventArgs(layout));
                }));
            }
            return layout;
        }

        private IEnumerable<Record> ViewableRecordsCore()
        {
            var layout = DefaultLayoutOrNull;
            var filterRecord = layout == null ? null : layout.FilterRecordIfAllowed;
            if (filterRecord != null) yield return filterRecord;
            foreach (var r in RecordManager.SortedRecords)
                if (r.Visibility == Visibility.Visible && !(r is DataRecord && ((DataRecord)r).IsFilteredOut == true)) yield return r;
            var summaryRecord = layout == null || DataSource == null ? null : layout.SummaryRecordIfAny;
            if (summaryRecord != null) yield return summaryRecord;
        }

        /// <summary>The records shown by the grid: the filter row first when filtering is allowed, then the data records, then the summary row when there are summaries.</summary>
        public Record[] GetRecordsInView(bool includeNestedRecords)
        {
            return ViewableRecords.ToArray();
        }

        #endregion

        #region activation

        public Record ActiveRecord
        {
            get { return activeRecord; }
            set
            {
                if (value == activeRecord) return;
                var old = activeRecord;
                if (old != null)
                {
                    var de = new RecordDeactivatingEventArgs(old as DataRecord);
                    OnRecordDeactivating(de);
                    if (de.Cancel) return;
                }
                if (value != null)
                {
                    var ae = new RecordActivatingEventArgs(value);
                    OnRecordActivating(ae);
                    if (ae.Cancel) return;
                }
                if (activeCell != null && activeCell.RecordBase != value)
                {
                    EndEditModeCore(true);
                    activeCell = null;
                }
                var oldData = old as DataRecord;
                if (oldData != null && !oldData.IsDeleted && UpdateMode != UpdateMode.OnUpdate && oldData.IsDataChanged) oldData.Update();
                activeRecord = value;
                if (value != null) OnRecordActivated(new RecordActivatedEventArgs(value));
            }
        }

        public Cell ActiveCell
        {
            get { return activeCell; }
            set
            {
                if (value == activeCell) return;
                if (activeCell != null)
                {
                    var de = new CellDeactivatingEventArgs(activeCell);
                    OnCellDeactivating(de);
                    if (de.Cancel) return;
                    EndEditModeCore(true);
                }
                if (value != null)
                {
                    var ae = new CellActivatingEventArgs(value);
                    OnCellActivating(ae);
                    if (ae.Cancel) return;
                    if (activeRecord != value.RecordBase)
                    {
                        ActiveRecord = value.RecordBase;
                        if (activeRecord != value.RecordBase) return;
                    }
                }
                activeCell = value;
                if (value != null) OnCellActivated(new CellActivatedEventArgs(value));
            }
        }

        // Changes the active items without events (data source replaced or records removed).
        internal void SetActive(Record record, Cell cell)
        {
            activeRecord = record;
            activeCell = cell;
        }

        public void BringCellIntoView(Cell cell)
        {
            if (cell != null) BringRecordIntoViewCore(cell.RecordBase);
        }

        public void BringRecordIntoView(Record record) { BringRecordIntoViewCore(record); }

        internal void BringRecordIntoViewCore(Record record)
        {
            ((RecordScrollInfo)ScrollInfo).MakeRecordVisible(record);
        }

        #endregion

        #region edit mode and commands

        internal Cell EditCell { get; private set; }

        internal bool StartEditModeCore(Cell cell)
        {
            if (cell == null) return false;
            if (EditCell == cell) return true;
            if (EditCell != null && !EndEditModeCore(true)) return false;
            if (!(cell is FilterCell) && !cell.Field.AllowEditResolved) return false;
            var presenter = CellValuePresenter.FromCell(cell);
            var starting = new EditModeStartingEventArgs(cell, presenter.Editor);
            OnEditModeStarting(starting);
            if (starting.Cancel) return false;
            presenter.LoadEditorValue();
            EditCell = cell;
            OnEditModeStarted(new EditModeStartedEventArgs(cell, presenter.Editor));
            return true;
        }

        internal bool EndEditModeCore(bool acceptChanges)
        {
            var cell = EditCell;
            if (cell == null) return false;
            var presenter = cell.Presenter;
            EditCell = null;
            if (acceptChanges && presenter != null) presenter.StoreEditorValue();
            OnEditModeEnded(new EditModeEndedEventArgs(cell, presenter == null ? null : presenter.Editor, acceptChanges));
            var fc = cell as FilterCell;
            if (fc != null && acceptChanges && fc.IsDataChanged) { fc.IsDataChanged = false; RaiseRecordFilterChanged(fc.RecordFilter); }
            var rec = cell.Record;
            if (acceptChanges && rec != null && !(rec is FilterRecord) && cell.IsDataChanged
                && (UpdateMode == UpdateMode.OnCellChange || UpdateMode == UpdateMode.OnCellChangeOrLostFocus))
                rec.Update();
            return true;
        }

        private List<DataRecord> FirstAndLast()
        {
            return RecordManager.GetFilteredInDataRecords().Where(r => r.Visibility == Visibility.Visible).ToList();
        }

        private IEnumerable<Field> VisibleFields(Record r)
        {
            return r.FieldLayout == null ? Enumerable.Empty<Field>() : r.FieldLayout.Fields.Where(f => f.Visibility == Visibility.Visible);
        }

        /// <summary>Carries out one of the DataPresenterCommands; returns false when it does not apply.</summary>
        public bool ExecuteCommand(RoutedCommand command)
        {
            if (command == null) return false;
            if (command == DataPresenterCommands.StartEditMode)
                return StartEditModeCore(ActiveCell ?? FirstEditableCell(ActiveRecord));
            if (command == DataPresenterCommands.EndEditModeAndAcceptChanges)
                return EndEditModeCore(true);
            if (command == DataPresenterCommands.EndEditModeAndDiscardChanges)
                return EndEditModeCore(false);
            if (command == DataPresenterCommands.EndEditModeAndCommitRecord)
            {
                bool ended = EndEditModeCore(true);
                var r = ActiveRecord as DataRecord;
                if (r != null && !(r is FilterRecord)) r.Update();
                return ended || r != null;
            }
            if (command == DataPresenterCommands.RecordFirstOverall || command == DataPresenterCommands.RecordLastOverall)
            {
                var list = FirstAndLast();
                if (list.Count == 0) return false;
                ActiveRecord = command == DataPresenterCommands.RecordFirstOverall ? list[0] : list[list.Count - 1];
                return true;
            }
            if (command == DataPresenterCommands.CellFirstOverall)
            {
                var first = FirstAndLast().FirstOrDefault();
                var field = first == null ? null : VisibleFields(first).FirstOrDefault();
                if (field == null) return false;
                ActiveCell = first.Cells[field];
                return ActiveCell == first.Cells[field];
            }
            if (command == DataPresenterCommands.CellNext)
                return MoveToNextCell();
            if (command == DataPresenterCommands.DeleteSelectedDataRecords)
                return DeleteSelectedDataRecords();
            return false;
        }

        private Cell FirstEditableCell(Record record)
        {
            if (record == null) return null;
            var field = VisibleFields(record).FirstOrDefault(f => f.AllowEditResolved);
            return field == null ? null : record.Cells[field];
        }

        private bool MoveToNextCell()
        {
            var cell = ActiveCell;
            if (cell == null) return false;
            var fields = VisibleFields(cell.RecordBase).ToList();
            int i = fields.IndexOf(cell.Field);
            if (i >= 0 && i + 1 < fields.Count) { ActiveCell = cell.RecordBase.Cells[fields[i + 1]]; return true; }
            var list = FirstAndLast();
            int ri = list.IndexOf(cell.Record);
            if (ri < 0 || ri + 1 >= list.Count) return false;
            var next = list[ri + 1];
            var nf = VisibleFields(next).FirstOrDefault();
            if (nf == null) return false;
            ActiveCell = next.Cells[nf];
            return true;
        }

        // Removes the selected data records (or the active one) from the data source.
        private bool DeleteSelectedDataRecords()
        {
            var recs = SelectedItems.Records.OfType<DataRecord>().Where(r => !(r is FilterRecord) && !r.IsDeleted).ToList();
            if (recs.Count == 0 && ActiveRecord is DataRecord && !(ActiveRecord is FilterRecord)) recs.Add((DataRecord)ActiveRecord);
            if (recs.Count == 0) return false;
            if (recs.Any(r => r.FieldLayout != null && !r.FieldLayout.AllowDeleteResolved)) return false;
            var args = new RecordsDeletingEventArgs(recs);
            OnRecordsDeleting(args);
            if (args.Cancel) return false;
            EndEditModeCore(false);
            if (ActiveRecord != null && recs.Contains(ActiveRecord)) SetActive(null, null);
            SelectedItems.ClearAll();
            var list = DataSource as IList;
            foreach (var r in recs)
            {
                var drv = r.DataItem as DataRowView;
                if (drv != null) drv.Delete();
                else if (list != null && !list.IsReadOnly && !list.IsFixedSize) list.Remove(r.DataItem);
                else continue;
                r.IsDeleted = true;
            }
            RecordManager.Invalidate(false);
            OnRecordsDeleted(new RecordsDeletedEventArgs());
            return true;
        }

        #endregion
    }

    public class XamDataGrid : DataPresenterBase
    {
    }

    /// <summary>Builds and keeps the records of the data source: one DataRecord per item, reused while the item stays.</summary>
    public class RecordManager
    {
        private readonly DataPresenterBase owner;
        private IEnumerable source;
        private List<DataRecord> unsorted = new List<DataRecord>();
        private List<Record> sorted = new List<Record>();
        private bool dirty = true, sortDirty = true, notifying, building;
        private int suspended;

        internal RecordManager(DataPresenterBase owner) { this.owner = owner; }

        internal void SetSource(IEnumerable value)
        {
            var bl = source as IBindingList;
            if (bl != null) bl.ListChanged -= OnListChanged;
            else if (source is INotifyCollectionChanged) ((INotifyCollectionChanged)source).CollectionChanged -= OnCollectionChanged;
            unsorted = new List<DataRecord>();
            sorted = new List<Record>();
            source = value;
            bl = source as IBindingList;
            notifying = bl != null || source is INotifyCollectionChanged;
            if (bl != null) bl.ListChanged += OnListChanged;
            else if (source is INotifyCollectionChanged) ((INotifyCollectionChanged)source).CollectionChanged += OnCollectionChanged;
            Invalidate(false);
        }

        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            // A changed value does not move records; the caller re-sorts with Records.RefreshSort().
            if (e.ListChangedType == ListChangedType.ItemChanged) return;
            if (e.ListChangedType == ListChangedType.PropertyDescriptorAdded || e.ListChangedType == ListChangedType.PropertyDescriptorDeleted
                || e.ListChangedType == ListChangedType.PropertyDescriptorChanged)
            {
                if (owner.DataSource != null) owner.Dispatcher.BeginInvoke(new Action(() => owner.EnsureLayout()));
            }
            Invalidate(false);
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) { Invalidate(false); }

        private sealed class Suspension : IDisposable
        {
            private RecordManager m;
            public Suspension(RecordManager m) { this.m = m; m.suspended++; }
            public void Dispose() { if (m != null) { m.suspended--; m = null; } }
        }

        // While suspended, layout changes made by the grid itself do not rebuild the records.
        internal IDisposable Suspend() { return new Suspension(this); }

        internal void Invalidate(bool sortOnly)
        {
            if (suspended > 0 && sortOnly == false) { dirty = true; return; }
            if (sortOnly) sortDirty = true; else dirty = true;
            if (!building && owner.DataSource != null) owner.ScheduleRecordsInViewChanged();
        }

        internal static object KeyOf(object item)
        {
            var drv = item as DataRowView;
            return drv != null ? drv.Row : item;
        }

        /// <summary>Name and type of every column (DataView / DataTable) or property of the items; null without data.</summary>
        internal Dictionary<string, Type> DescribeColumns()
        {
            if (source == null) return null;
            var result = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            var view = source as DataView;
            var table = view != null ? view.Table : source as DataTable;
            if (table != null)
            {
                foreach (DataColumn c in table.Columns) result[c.ColumnName] = c.DataType;
                return result;
            }
            PropertyDescriptorCollection props = null;
            var typed = source as ITypedList;
            if (typed != null) props = typed.GetItemProperties(null);
            else
            {
                var first = source.Cast<object>().FirstOrDefault();
                if (first != null && !(first is string) && !first.GetType().IsPrimitive) props = TypeDescriptor.GetProperties(first);
            }
            if (props != null)
                foreach (PropertyDescriptor p in props) result[p.Name] = p.PropertyType;
            return result;
        }

        /// <summary>The records in display order (sorted by the SortedFields of the layout).</summary>
        internal List<Record> SortedRecords
        {
            get { Ensure(); return sorted; }
        }

        private void Ensure()
        {
            if (building) return;
            if (source == null) { if (sorted.Count > 0 || unsorted.Count > 0) { unsorted = new List<DataRecord>(); sorted = new List<Record>(); } return; }
            bool rebuild = dirty || !notifying;
            if (!rebuild && !sortDirty) return;
            building = true;
            bool changed = false;
            try
            {
                var layout = owner.EnsureLayout();
                if (rebuild)
                {
                    dirty = false;
                    var old = new Dictionary<object, Queue<DataRecord>>();
                    foreach (var r in unsorted)
                    {
                        var k = KeyOf(r.DataItem) ?? r;
                        Queue<DataRecord> q;
                        if (!old.TryGetValue(k, out q)) old[k] = q = new Queue<DataRecord>();
                        q.Enqueue(r);
                    }
                    var next = new List<DataRecord>();
                    int i = 0;
                    foreach (var item in source)
                    {
                        var k = KeyOf(item);
                        Queue<DataRecord> q;
                        DataRecord rec;
                        if (k != null && old.TryGetValue(k, out q) && q.Count > 0) rec = q.Dequeue();
                        else rec = new DataRecord(layout, item, i);
                        rec.DataItem = item;
                        rec.DataItemIndex = i;
                        rec.FieldLayout = layout;
                        rec.IsDeleted = false;
                        next.Add(rec);
                        i++;
                    }
                    // Records whose item left the source; the item was deleted unless it is a row that still exists (filtered out by the view).
                    foreach (var q in old.Values)
                        foreach (var r in q)
                        {
                            var gone = r.DataItem as DataRowView;
                            r.IsDeleted = gone == null || gone.Row.RowState == DataRowState.Deleted || gone.Row.RowState == DataRowState.Detached;
                            changed = true;
                        }
                    if (!changed) changed = next.Count != unsorted.Count || !next.SequenceEqual(unsorted);
                    unsorted = next;
                    sortDirty = true;
                }
                if (sortDirty)
                {
                    sortDirty = false;
                    var newSorted = Sort(unsorted, layout).Cast<Record>().ToList();
                    if (!changed) changed = !newSorted.SequenceEqual(sorted);
                    sorted = newSorted;
                }
            }
            finally { building = false; }
            if (changed)
            {
                var active = owner.ActiveRecord as DataRecord;
                if (active != null && !(active is FilterRecord) && !unsorted.Contains(active)) owner.SetActive(null, null);
                owner.SelectedItems.RemoveDeleted();
                owner.Records.RaiseReset();
                owner.ScheduleRecordsInViewChanged();
            }
        }

        private static IEnumerable<DataRecord> Sort(List<DataRecord> records, FieldLayout layout)
        {
            IEnumerable<DataRecord> result = records;
            if (layout == null) return result;
            IOrderedEnumerable<DataRecord> ordered = null;
            foreach (var sd in layout.SortedFields.ToList())
            {
                var field = layout.Fields[sd.FieldName];
                if (field == null) continue;
                Func<DataRecord, object> key = r => { var c = r.Cells[field]; return c == null ? null : c.Value; };
                bool desc = sd.Direction == ListSortDirection.Descending;
                if (ordered == null) ordered = desc ? records.OrderByDescending(key, ValueComparer.Instance) : records.OrderBy(key, ValueComparer.Instance);
                else ordered = desc ? ordered.ThenByDescending(key, ValueComparer.Instance) : ordered.ThenBy(key, ValueComparer.Instance);
            }
            return ordered ?? result;
        }

        /// <summary>The data records that pass the record filters, in display order.</summary>
        public IEnumerable<DataRecord> GetFilteredInDataRecords()
        {
            return SortedRecords.OfType<DataRecord>().Where(r => r.IsFilteredOut != true).ToList();
        }

        internal int VisibleIndexOf(Record record)
        {
            if (!(record is DataRecord) || record.Visibility != Visibility.Visible) return -1;
            return GetFilteredInDataRecords().Where(r => r.Visibility == Visibility.Visible).ToList().IndexOf((DataRecord)record);
        }

        private sealed class ValueComparer : IComparer<object>
        {
            public static readonly ValueComparer Instance = new ValueComparer();

            public int Compare(object x, object y)
            {
                bool xn = x == null || x == DBNull.Value, yn = y == null || y == DBNull.Value;
                if (xn || yn) return xn == yn ? 0 : (xn ? -1 : 1);
                if (x is string && y is string) return string.Compare((string)x, (string)y, StringComparison.CurrentCulture);
                try { return Comparer.Default.Compare(x, y); }
                catch (ArgumentException) { return string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCulture); }
            }
        }
    }

    /// <summary>Scroll position of the record area: vertical offset in records, horizontal offset in pixels.</summary>
    internal class RecordScrollInfo : IScrollInfo
    {
        internal const double RecordHeight = 22;
        private readonly DataPresenterBase owner;
        private double vertical, horizontal;

        public RecordScrollInfo(DataPresenterBase owner) { this.owner = owner; }

        public bool CanVerticallyScroll { get; set; }
        public bool CanHorizontallyScroll { get; set; }
        public ScrollViewer ScrollOwner { get; set; }
        public double ExtentHeight { get { return owner.ViewableRecords.Count; } }
        public double ViewportHeight { get { return Math.Max(1, Math.Floor(owner.ActualHeight / RecordHeight)); } }

        public double ExtentWidth
        {
            get
            {
                var l = owner.DefaultLayoutOrNull;
                return l == null ? 0 : l.Fields.Where(f => f.Visibility == Visibility.Visible).Sum(f => f.CellWidthResolved);
            }
        }

        public double ViewportWidth { get { return owner.ActualWidth; } }
        public double VerticalOffset { get { return vertical; } }
        public double HorizontalOffset { get { return horizontal; } }

        public void SetVerticalOffset(double offset)
        {
            var v = Math.Max(0, Math.Min(offset, ExtentHeight - ViewportHeight));
            if (v == vertical) return;
            vertical = v;
            owner.ScheduleRecordsInViewChanged();
        }

        public void SetHorizontalOffset(double offset) { horizontal = Math.Max(0, Math.Min(offset, ExtentWidth - ViewportWidth)); }

        public void LineUp() { SetVerticalOffset(vertical - 1); }
        public void LineDown() { SetVerticalOffset(vertical + 1); }
        public void LineLeft() { SetHorizontalOffset(horizontal - 16); }
        public void LineRight() { SetHorizontalOffset(horizontal + 16); }
        public void PageUp() { SetVerticalOffset(vertical - ViewportHeight); }
        public void PageDown() { SetVerticalOffset(vertical + ViewportHeight); }
        public void PageLeft() { SetHorizontalOffset(horizontal - ViewportWidth); }
        public void PageRight() { SetHorizontalOffset(horizontal + ViewportWidth); }
        public void MouseWheelUp() { SetVerticalOffset(vertical - 3); }
        public void MouseWheelDown() { SetVerticalOffset(vertical + 3); }
        public void MouseWheelLeft() { LineLeft(); }
        public void MouseWheelRight() { LineRight(); }
        public Rect MakeVisible(Visual visual, Rect rectangle) { return rectangle; }

        internal void MakeRecordVisible(Record record)
        {
            var list = owner.ViewableRecords.ToList();
            int i = list.IndexOf(record);
            if (i < 0) return;
            if (i < vertical) SetVerticalOffset(i);
            else if (i >= vertical + ViewportHeight) SetVerticalOffset(i - ViewportHeight + 1);
        }
    }

    /// <summary>What is selected in the grid: records, cells and fields.</summary>
    public class SelectedItemHolder : IEnumerable<object>
    {
        internal SelectedItemHolder(DataPresenterBase owner)
        {
            Records = new SelectedRecordCollection(owner);
            Cells = new SelectedCellCollection(owner);
            Fields = new SelectedFieldCollection(owner);
        }

        public SelectedRecordCollection Records { get; }
        public SelectedCellCollection Cells { get; }
        public SelectedFieldCollection Fields { get; }

        /// <summary>Number of selected records, cells and fields.</summary>
        public int Count() { return Records.Count + Cells.Count + Fields.Count; }

        internal void ClearAll() { Records.Clear(); Cells.Clear(); Fields.Clear(); }

        internal void RemoveDeleted()
        {
            foreach (var r in Records.OfType<DataRecord>().Where(r => r.IsDeleted).ToList()) Records.Remove(r);
            foreach (var c in Cells.Where(c => c.Record != null && c.Record.IsDeleted).ToList()) Cells.Remove(c);
        }

        public IEnumerator<object> GetEnumerator() { return Records.Cast<object>().Concat(Cells).Concat(Fields).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Base of the selection collections; every change raises SelectedItemsChanged on the grid.</summary>
    public abstract class SelectedItemCollectionBase<T> : IEnumerable<T> where T : class
    {
        private readonly List<T> items = new List<T>();
        private readonly DataPresenterBase owner;

        internal SelectedItemCollectionBase(DataPresenterBase owner) { this.owner = owner; }

        public int Count { get { return items.Count; } }
        public T this[int index] { get { return items[index]; } }
        public bool Contains(T item) { return items.Contains(item); }

        internal void Add(T item)
        {
            if (item == null || items.Contains(item)) return;
            items.Add(item);
            owner.RaiseSelectedItemsChanged(typeof(T));
        }

        internal void Remove(T item)
        {
            if (items.Remove(item)) owner.RaiseSelectedItemsChanged(typeof(T));
        }

        public void Clear()
        {
            if (items.Count == 0) return;
            items.Clear();
            owner.RaiseSelectedItemsChanged(typeof(T));
        }

        public IEnumerator<T> GetEnumerator() { return items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SelectedRecordCollection : SelectedItemCollectionBase<Record>
    {
        internal SelectedRecordCollection(DataPresenterBase owner) : base(owner) { }
    }

    public class SelectedCellCollection : SelectedItemCollectionBase<Cell>
    {
        internal SelectedCellCollection(DataPresenterBase owner) : base(owner) { }
    }

    public class SelectedFieldCollection : SelectedItemCollectionBase<Field>
    {
        internal SelectedFieldCollection(DataPresenterBase owner) : base(owner) { }
    }
}
