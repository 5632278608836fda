// Stand-in for the Infragistics WPF DataPresenter library (InfragisticsWPF3.DataPresenter.v10.2),
// written for this project because the library is not available here.
// Records (one DataRecord per item of the data source), their cells and record collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using Infragistics.Windows.Controls;

namespace Infragistics.Windows.DataPresenter
{
    public abstract class Record
    {
        private CellCollection cells;
        private RecordCollection childRecords;
        private bool isExpanded;

        internal Record(FieldLayout layout)
        {
            FieldLayout = layout;
            Visibility = Visibility.Visible;
        }

        public FieldLayout FieldLayout { get; internal set; }
        public DataPresenterBase DataPresenter { get { return FieldLayout == null ? null : FieldLayout.DataPresenter; } }
        public abstract RecordType RecordType { get; }
        public object Tag { get; set; }
        public Visibility Visibility { get; set; }
        public virtual bool IsAddRecord { get { return false; } }
        public Record ParentRecord { get; internal set; }
        public DataRecord ParentDataRecord { get { return ParentRecord as DataRecord; } }

        public CellCollection Cells
        {
            get
            {
                if (cells == null) cells = CreateCells();
                cells.Sync();
                return cells;
            }
        }

        internal virtual CellCollection CreateCells() { return new CellCollection(this); }

        /// <summary>Records nested under this one (empty for flat data).</summary>
        public RecordCollection ChildRecords
        {
            get
            {
                if (childRecords == null) childRecords = new RecordCollection(FieldLayout, this);
                return childRecords;
            }
        }

        private ViewableRecordCollection viewableChildRecords;
        public ViewableRecordCollection ViewableChildRecords
        {
            get
            {
                if (viewableChildRecords == null)
                    viewableChildRecords = new ViewableRecordCollection(() => ChildRecords.Where(r => r.Visibility == Visibility.Visible && !(r is DataRecord && ((DataRecord)r).IsFilteredOut == true)));
                return viewableChildRecords;
            }
        }
        public bool HasChildren { get { return childRecords != null && childRecords.Count > 0; } }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set { isExpanded = value; }
        }

        /// <summary>Position in the collection that holds the record (-1 when it is in none).</summary>
        public virtual int Index
        {
            get
            {
                var dp = DataPresenter;
                if (ParentRecord != null) return ParentRecord.ChildRecords.IndexOf(this);
                return dp == null ? -1 : dp.Records.IndexOf(this);
            }
        }

        /// <summary>Position among the records that are shown (not filtered out, not hidden); -1 when not shown.</summary>
        public virtual int VisibleIndex
        {
            get
            {
                var dp = DataPresenter;
                if (dp == null) return -1;
                return dp.RecordManager.VisibleIndexOf(this);
            }
        }

        public bool IsActive
        {
            get { return DataPresenter != null && DataPresenter.ActiveRecord == this; }
            set
            {
                var dp = DataPresenter;
                if (dp == null) return;
                if (value) dp.ActiveRecord = this;
                else if (dp.ActiveRecord == this) dp.ActiveRecord = null;
            }
        }

        public bool IsSelected
        {
            get { return DataPresenter != null && DataPresenter.SelectedItems.Records.Contains(this); }
            set
            {
                var dp = DataPresenter;
                if (dp == null) return;
                var sel = dp.SelectedItems.Records;
                if (value && !sel.Contains(this)) sel.Add(this);
                else if (!value && sel.Contains(this)) sel.Remove(this);
            }
        }
    }

    public class DataRecord : Record
    {
        internal DataRecord(FieldLayout layout, object dataItem, int dataItemIndex) : base(layout)
        {
            DataItem = dataItem;
            DataItemIndex = dataItemIndex;
        }

        public object DataItem { get; internal set; }
        public int DataItemIndex { get; internal set; }
        public bool IsDeleted { get; internal set; }
        public override RecordType RecordType { get { return RecordType.DataRecord; } }

        /// <summary>True when a cell value was changed and the record has not been updated since.</summary>
        public bool IsDataChanged { get { return Cells.Any(c => c.IsDataChanged); } }

        /// <summary>Whether the record fails the record filters of its layout.</summary>
        public bool? IsFilteredOut
        {
            get
            {
                if (FieldLayout == null) return null;
                var active = FieldLayout.RecordFilters.Where(f => f.Conditions.Count > 0).ToList();
                if (active.Count == 0) return false;
                foreach (var rf in active)
                {
                    var field = rf.Field ?? FieldLayout.Fields[rf.FieldName];
                    if (field == null) continue;
                    var cell = Cells[field];
                    if (!rf.Conditions.IsMatch(cell == null ? null : cell.Value, null)) return true;
                }
                return false;
            }
        }

        public Visibility VisibilityResolved
        {
            get { return Visibility == Visibility.Visible && IsFilteredOut != true ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>Commits pending edits of the data item and clears the changed flags; raises RecordUpdated when something had changed.</summary>
        public bool Update()
        {
            bool changed = false;
            foreach (var c in Cells)
            {
                if (c.IsDataChanged) changed = true;
                c.IsDataChanged = false;
            }
            var editable = DataItem as IEditableObject;
            if (editable != null) editable.EndEdit();
            if (changed && DataPresenter != null) DataPresenter.RaiseRecordUpdated(this);
            return true;
        }

        /// <summary>Reads the value of the field again from the data item.</summary>
        public void RefreshCellValue(Field field)
        {
            var c = Cells[field];
            if (c != null) c.RefreshFromSource();
        }

        public void BringIntoView()
        {
            if (DataPresenter != null) DataPresenter.BringRecordIntoViewCore(this);
        }

        // Reading and writing the data item, by field name.
        internal object GetItemValue(string name, out bool found)
        {
            found = false;
            var item = DataItem;
            if (item == null || string.IsNullOrEmpty(name)) return null;
            var drv = item as DataRowView;
            if (drv != null)
            {
                if (!drv.Row.Table.Columns.Contains(name)) return null;
                found = true;
                return drv[name];
            }
            var row = item as DataRow;
            if (row != null)
            {
                if (!row.Table.Columns.Contains(name)) return null;
                found = true;
                return row[name];
            }
            var dict = item as IDictionary;
            if (dict != null)
            {
                found = dict.Contains(name);
                return found ? dict[name] : null;
            }
            var pd = TypeDescriptor.GetProperties(item).Find(name, true);
            if (pd == null) return null;
            found = true;
            return pd.GetValue(item);
        }

        internal bool SetItemValue(string name, object value)
        {
            var item = DataItem;
            if (item == null || string.IsNullOrEmpty(name)) return false;
            var drv = item as DataRowView;
            var row = drv != null ? drv.Row : item as DataRow;
            if (row != null)
            {
                var col = row.Table.Columns[name];
                if (col == null) return false;
                var v = ConvertFor(value, col.DataType);
                row[col] = v ?? DBNull.Value;
                return true;
            }
            var dict = item as IDictionary;
            if (dict != null) { dict[name] = value; return true; }
            var pd = TypeDescriptor.GetProperties(item).Find(name, true);
            if (pd == null || pd.IsReadOnly) return false;
            pd.SetValue(item, ConvertFor(value == DBNull.Value ? null : value, pd.PropertyType));
            return true;
        }

        // Editors hand back text; a blank text becomes no value, other text is converted to the column/property type when it parses.
        private static object ConvertFor(object value, Type type)
        {
            var text = value as string;
            if (text == null || type == typeof(string) || type == typeof(object)) return value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (text.Trim().Length == 0) return null;
            try { return target.IsEnum ? Enum.Parse(target, text, true) : Convert.ChangeType(text, target, System.Globalization.CultureInfo.CurrentCulture); }
            catch (FormatException) { return value; }
            catch (InvalidCastException) { return value; }
            catch (OverflowException) { return value; }
        }

        internal static Type GetItemType(object item, string name)
        {
            var drv = item as DataRowView;
            var row = drv != null ? drv.Row : item as DataRow;
            if (row != null) return row.Table.Columns.Contains(name) ? row.Table.Columns[name].DataType : null;
            if (item == null) return null;
            var pd = TypeDescriptor.GetProperties(item).Find(name, true);
            return pd == null ? null : pd.PropertyType;
        }
    }

    /// <summary>The filter row of a layout: one FilterCell per field, each editing the RecordFilter of its field.</summary>
    public class FilterRecord : DataRecord
    {
        internal FilterRecord(FieldLayout layout) : base(layout, null, -1) { }

        public override RecordType RecordType { get { return RecordType.FilterRecord; } }
        internal override CellCollection CreateCells() { return new FilterCellCollection(this); }
        public new FilterCellCollection Cells { get { return (FilterCellCollection)base.Cells; } }
        public override int Index { get { return -1; } }
        public override int VisibleIndex { get { return -1; } }
    }

    public class GroupByRecord : Record
    {
        internal GroupByRecord(FieldLayout layout, string description) : base(layout) { Description = description; }

        public override RecordType RecordType { get { return RecordType.GroupByField; } }
        public string Description { get; internal set; }
    }

    public class SummaryRecord : Record
    {
        internal SummaryRecord(FieldLayout layout, RecordCollectionBase records) : base(layout)
        {
            SummaryResults = new SummaryResultCollection(records);
        }

        public override RecordType RecordType { get { return RecordType.SummaryRecord; } }
        public SummaryResultCollection SummaryResults { get; }
    }

    public class Cell
    {
        private object ownValue;
        private bool hasOwnValue;

        internal Cell(Record record, Field field)
        {
            RecordBase = record;
            Field = field;
        }

        internal Record RecordBase { get; private set; }
        public DataRecord Record { get { return RecordBase as DataRecord; } }
        public Field Field { get; }
        public DataPresenterBase DataPresenter { get { return RecordBase.DataPresenter; } }
        public object Tag { get; set; }
        public bool IsDataChanged { get; set; }
        internal CellValuePresenter Presenter { get; set; }

        /// <summary>Style for the editor of this cell only; when null the field's EditorStyle is used.</summary>
        public Style EditorStyle
        {
            get { return editorStyle; }
            set
            {
                editorStyle = value;
                var editor = Presenter == null ? null : Presenter.Editor;
                if (editor != null && value != null && (value.TargetType == null || value.TargetType.IsAssignableFrom(editor.GetType()))) editor.Style = value;
            }
        }
        private Style editorStyle;

        /// <summary>The value of the field in the record's data item; unbound fields keep their own value.</summary>
        public virtual object Value
        {
            get
            {
                if (hasOwnValue) return ownValue;
                var dr = Record;
                if (dr == null) return null;
                bool found;
                var v = dr.GetItemValue(Field.Name, out found);
                return v;
            }
            set
            {
                var old = Value;
                var dr = Record;
                bool written = !(Field is UnboundField) && dr != null && dr.SetItemValue(Field.Name, value);
                if (!written) { ownValue = value; hasOwnValue = true; }
                if (!object.Equals(old, Value)) IsDataChanged = true;
            }
        }

        internal void RefreshFromSource()
        {
            if (Field is UnboundField) return;
            bool found;
            if (Record != null) { Record.GetItemValue(Field.Name, out found); if (found) { hasOwnValue = false; ownValue = null; } }
        }

        public bool IsActive
        {
            get { return DataPresenter != null && DataPresenter.ActiveCell == this; }
            set
            {
                var dp = DataPresenter;
                if (dp == null) return;
                if (value) dp.ActiveCell = this;
                else if (dp.ActiveCell == this) dp.ActiveCell = null;
            }
        }

        public bool IsInEditMode
        {
            get { return DataPresenter != null && DataPresenter.EditCell == this; }
            set
            {
                var dp = DataPresenter;
                if (dp == null) return;
                if (value) { dp.ActiveCell = this; dp.StartEditModeCore(this); }
                else if (dp.EditCell == this) dp.EndEditModeCore(true);
            }
        }

        public bool IsSelected
        {
            get { return DataPresenter != null && DataPresenter.SelectedItems.Cells.Contains(this); }
        }

        /// <summary>Leaves edit mode, keeping the edited value.</summary>
        public void EndEditMode()
        {
            var dp = DataPresenter;
            if (dp != null && dp.EditCell == this) dp.EndEditModeCore(true);
        }
    }

    /// <summary>A cell of the filter row. Its Value is the filter operand; setting it rewrites the conditions of its RecordFilter.</summary>
    public class FilterCell : Cell
    {
        private object operand;

        internal FilterCell(FilterRecord record, Field field) : base(record, field) { }

        public RecordFilter RecordFilter { get { return RecordBase.FieldLayout.RecordFilters[Field.Name]; } }

        public override object Value
        {
            get { return operand; }
            set
            {
                if (object.Equals(operand, value)) return;
                operand = value;
                IsDataChanged = true;
                var rf = RecordFilter;
                rf.Conditions.Clear();
                if (value != null && value != DBNull.Value && value.ToString().Length > 0)
                {
                    var op = Presenter is FilterCellValuePresenter ? ((FilterCellValuePresenter)Presenter).Operator : null;
                    rf.Conditions.Add(new ComparisonCondition(op ?? Field.Settings.FilterOperatorDefaultValue ?? ComparisonOperator.Equals, value));
                }
            }
        }
    }

    public class CellCollection : IEnumerable<Cell>
    {
        private readonly Dictionary<Field, Cell> byField = new Dictionary<Field, Cell>();
        private readonly List<Cell> list = new List<Cell>();
        private int version = -1;
        private FieldCollection fields;

        internal CellCollection(Record record) { RecordBase = record; }

        internal Record RecordBase { get; private set; }
        public DataRecord Record { get { return RecordBase as DataRecord; } }

        internal virtual Cell CreateCell(Field field) { return new Cell(RecordBase, field); }

        // Keeps one cell per field of the record's layout, in field order.
        internal void Sync()
        {
            var layout = RecordBase.FieldLayout;
            var f = layout == null ? null : layout.Fields;
            if (f == fields && (f == null || f.Version == version)) return;
            fields = f;
            version = f == null ? 0 : f.Version;
            list.Clear();
            if (f == null) return;
            foreach (var field in f)
            {
                Cell c;
                if (!byField.TryGetValue(field, out c)) { c = CreateCell(field); byField[field] = c; }
                list.Add(c);
            }
        }

        public int Count { get { Sync(); return list.Count; } }
        public Cell this[int index] { get { Sync(); return list[index]; } }

        /// <summary>The cell of the field with this name, or null when the layout has no such field.</summary>
        public Cell this[string fieldName]
        {
            get
            {
                Sync();
                if (fieldName == null) return null;
                var field = fields == null ? null : fields[fieldName];
                return field == null ? null : this[field];
            }
        }

        public Cell this[Field field]
        {
            get
            {
                Sync();
                if (field == null) return null;
                Cell c;
                if (byField.TryGetValue(field, out c) && list.Contains(c)) return c;
                var same = list.FirstOrDefault(x => x.Field.Name == field.Name);
                return same;
            }
        }

        public IEnumerator<Cell> GetEnumerator() { Sync(); return list.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class FilterCellCollection : CellCollection
    {
        internal FilterCellCollection(FilterRecord record) : base(record) { }
        internal override Cell CreateCell(Field field) { return new FilterCell((FilterRecord)RecordBase, field); }
        public new FilterCell this[int index] { get { return (FilterCell)base[index]; } }
        public new FilterCell this[string fieldName] { get { return (FilterCell)base[fieldName]; } }
        public new FilterCell this[Field field] { get { return (FilterCell)base[field]; } }
    }

    /// <summary>Common base of record collections: the records plus the summaries computed over them.</summary>
    public abstract class RecordCollectionBase : IEnumerable<Record>
    {
        private SummaryResultCollection summaryResults;

        internal RecordCollectionBase(FieldLayout layout, Record parent)
        {
            FieldLayoutCore = layout;
            ParentRecord = parent;
        }

        internal FieldLayout FieldLayoutCore { get; set; }
        internal abstract IList<Record> Items { get; }

        public virtual DataPresenterBase DataPresenter { get { return FieldLayoutCore == null ? null : FieldLayoutCore.DataPresenter; } }
        public FieldLayout FieldLayout { get { return FieldLayoutCore ?? (DataPresenter == null ? null : DataPresenter.DefaultLayoutOrNull); } }
        public Record ParentRecord { get; }
        public int Count { get { return Items.Count; } }
        public Record this[int index] { get { return Items[index]; } }
        internal int IndexOf(Record record) { return Items.IndexOf(record); }

        public SummaryResultCollection SummaryResults
        {
            get
            {
                if (summaryResults == null) summaryResults = new SummaryResultCollection(this);
                return summaryResults;
            }
        }

        public IEnumerator<Record> GetEnumerator() { return Items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class RecordCollection : RecordCollectionBase, INotifyCollectionChanged
    {
        private readonly List<Record> own = new List<Record>();
        private readonly DataPresenterBase topOwner;

        internal RecordCollection(FieldLayout layout, Record parent) : base(layout, parent) { }

        internal RecordCollection(DataPresenterBase owner) : base(null, null) { topOwner = owner; }

        internal override IList<Record> Items
        {
            get
            {
                if (topOwner != null) return topOwner.RecordManager.SortedRecords;
                return own;
            }
        }

        public override DataPresenterBase DataPresenter { get { return topOwner ?? base.DataPresenter; } }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        internal void RaiseReset()
        {
            var h = CollectionChanged;
            if (h != null) h(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>Sorts the records again by the SortedFields of their layout.</summary>
        public void RefreshSort()
        {
            if (topOwner != null) topOwner.RecordManager.Invalidate(true);
        }

        public void ExpandAll(bool recursive)
        {
            foreach (var r in this) { r.IsExpanded = true; if (recursive && r.HasChildren) r.ChildRecords.ExpandAll(true); }
        }

        public void CollapseAll(bool recursive)
        {
            foreach (var r in this) { r.IsExpanded = false; if (recursive && r.HasChildren) r.ChildRecords.CollapseAll(true); }
        }
    }

    /// <summary>Records of a grouped level (grouping is done only by the grid UI, which this stand-in does not have).</summary>
    public class GroupByRecordCollection : RecordCollection
    {
        internal GroupByRecordCollection(FieldLayout layout, Record parent) : base(layout, parent) { }
    }

    /// <summary>The records that are shown: not filtered out and not hidden.</summary>
    public class ViewableRecordCollection : IEnumerable<Record>, INotifyCollectionChanged
    {
        private readonly Func<IEnumerable<Record>> source;

        internal ViewableRecordCollection(Func<IEnumerable<Record>> source) { this.source = source; }

        private List<Record> Items { get { return source().ToList(); } }
        public int Count { get { return Items.Count; } }
        public Record this[int index] { get { return Items[index]; } }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        internal void RaiseReset()
        {
            var h = CollectionChanged;
            if (h != null) h(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public IEnumerator<Record> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
