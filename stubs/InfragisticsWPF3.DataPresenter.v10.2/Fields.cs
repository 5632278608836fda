// Stand-in for the Infragistics WPF DataPresenter library (InfragisticsWPF3.DataPresenter.v10.2),
// written for this project because the library is not available here.
// Fields, field layouts, their settings and sort descriptions.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using Infragistics.Windows.Controls;

namespace Infragistics.Windows.DataPresenter
{
    internal static class Dp
    {
        public static DependencyProperty Reg<TOwner, T>(string name)
        {
            return DependencyProperty.Register(name, typeof(T), typeof(TOwner));
        }
    }

    /// <summary>Width or height of a field; Value is in device independent pixels.</summary>
    [TypeConverter(typeof(FieldLengthConverter))]
    public struct FieldLength : IEquatable<FieldLength>
    {
        private readonly double value;
        public FieldLength(double value) { this.value = value; }
        public double Value { get { return value; } }
        public static implicit operator FieldLength(double pixels) { return new FieldLength(pixels); }
        public bool Equals(FieldLength other) { return value.Equals(other.value); }
        public override bool Equals(object obj) { return obj is FieldLength && Equals((FieldLength)obj); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public override string ToString() { return value.ToString(CultureInfo.InvariantCulture); }
    }

    public class FieldLengthConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || sourceType == typeof(double) || sourceType == typeof(int) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
                return new FieldLength(double.Parse(((string)value).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture));
            if (value is double || value is int)
                return new FieldLength(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            return base.ConvertFrom(context, culture, value);
        }
    }

    /// <summary>Row/column slot of a field in the layout.</summary>
    public class FieldPosition
    {
        public FieldPosition(int column, int row, int columnSpan, int rowSpan)
        {
            Column = column; Row = row; ColumnSpan = columnSpan; RowSpan = rowSpan;
        }
        public int Column { get; }
        public int Row { get; }
        public int ColumnSpan { get; }
        public int RowSpan { get; }
    }

    /// <summary>Base of Field: a named item that reports its property changes.</summary>
    public class FieldItem : DependencyObject, INotifyPropertyChanged
    {
        public static readonly DependencyProperty NameProperty = Dp.Reg<FieldItem, string>("Name");
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(FieldItem), new PropertyMetadata(Visibility.Visible));
        public string Name { get { return (string)GetValue(NameProperty); } set { SetValue(NameProperty, value); } }
        public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }

        public event PropertyChangedEventHandler PropertyChanged;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            RaisePropertyChanged(e.Property.Name);
        }

        protected void RaisePropertyChanged(string name)
        {
            var h = PropertyChanged;
            if (h != null) h(this, new PropertyChangedEventArgs(name));
        }

        public override string ToString() { return Name; }
    }

    public class Field : FieldItem
    {
        internal const double DefaultCellWidth = 100;

        public static readonly DependencyProperty LabelProperty = Dp.Reg<Field, object>("Label");
        public static readonly DependencyProperty WidthProperty = Dp.Reg<Field, FieldLength?>("Width");
        public static readonly DependencyProperty SettingsProperty = Dp.Reg<Field, FieldSettings>("Settings");
        public static readonly DependencyProperty TagProperty = Dp.Reg<Field, object>("Tag");
        public static readonly DependencyProperty FixedLocationProperty = DependencyProperty.Register("FixedLocation", typeof(FixedFieldLocation), typeof(Field), new PropertyMetadata(FixedFieldLocation.Scrollable));
        public static readonly DependencyProperty FixedButtonVisibilityProperty = DependencyProperty.Register("FixedButtonVisibility", typeof(Visibility), typeof(Field), new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty DataTypeProperty = Dp.Reg<Field, Type>("DataType");

        public Field() { }
        public Field(string name) { Name = name; }
        public Field(string name, object label) { Name = name; Label = label; }

        public object Label { get { return GetValue(LabelProperty); } set { SetValue(LabelProperty, value); } }
        public FieldLength? Width { get { return (FieldLength?)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public object Tag { get { return GetValue(TagProperty); } set { SetValue(TagProperty, value); } }
        public FixedFieldLocation FixedLocation { get { return (FixedFieldLocation)GetValue(FixedLocationProperty); } set { SetValue(FixedLocationProperty, value); } }
        public Visibility FixedButtonVisibility { get { return (Visibility)GetValue(FixedButtonVisibilityProperty); } set { SetValue(FixedButtonVisibilityProperty, value); } }

        /// <summary>Type of the values of this field (taken from the data source column when the layout is bound).</summary>
        public Type DataType { get { return (Type)GetValue(DataTypeProperty) ?? typeof(object); } set { SetValue(DataTypeProperty, value); } }

        /// <summary>Per-field settings; created on first use so callers can write Settings.X directly.</summary>
        public FieldSettings Settings
        {
            get
            {
                var s = (FieldSettings)GetValue(SettingsProperty);
                if (s == null) { s = new FieldSettings(); SetValue(SettingsProperty, s); }
                return s;
            }
            set { SetValue(SettingsProperty, value); }
        }

        internal FieldSettings SettingsOrNull { get { return (FieldSettings)GetValue(SettingsProperty); } }

        public FieldLayout Owner { get; internal set; }

        public int Index { get { return Owner == null ? -1 : Owner.Fields.IndexOf(this); } }
        public FieldPosition ActualPosition { get { return new FieldPosition(Math.Max(Index, 0), 0, 1, 1); } }
        public bool IsFixed { get { return FixedLocation == FixedFieldLocation.FixedToNearEdge || FixedLocation == FixedFieldLocation.FixedToFarEdge || FixedLocation == FixedFieldLocation.FixedToLeft || FixedLocation == FixedFieldLocation.FixedToNearSide; } }

        /// <summary>True for the first field of the layout (the one a record is identified by).</summary>
        public bool IsPrimary { get { return Index == 0; } }

        /// <summary>A field shows child records when its values are lists (not strings or byte arrays).</summary>
        public bool IsExpandableResolved
        {
            get
            {
                var t = DataType;
                return t != typeof(string) && t != typeof(byte[]) && typeof(System.Collections.IEnumerable).IsAssignableFrom(t);
            }
        }

        /// <summary>Whether the cell of this field in the active record is in edit mode; setting it true starts editing that cell.</summary>
        public bool IsInEditMode
        {
            get
            {
                var dp = Owner == null ? null : Owner.DataPresenter;
                return dp != null && dp.EditCell != null && dp.EditCell.Field == this;
            }
            set
            {
                var dp = Owner == null ? null : Owner.DataPresenter;
                if (dp == null) return;
                if (!value) { if (IsInEditMode) dp.EndEditModeCore(true); return; }
                var record = dp.ActiveRecord;
                var cell = record == null ? null : record.Cells[this];
                if (cell != null) cell.IsInEditMode = true;
            }
        }

        internal T Resolve<T>(Func<FieldSettings, T?> get) where T : struct
        {
            var v = SettingsOrNull == null ? null : get(SettingsOrNull);
            if (v == null && Owner != null && Owner.FieldSettingsOrNull != null) v = get(Owner.FieldSettingsOrNull);
            var dp = Owner == null ? null : Owner.DataPresenter;
            if (v == null && dp != null && dp.FieldSettingsOrNull != null) v = get(dp.FieldSettingsOrNull);
            return v ?? default(T);
        }

        internal T? ResolveNullable<T>(Func<FieldSettings, T?> get) where T : struct
        {
            var v = SettingsOrNull == null ? null : get(SettingsOrNull);
            if (v == null && Owner != null && Owner.FieldSettingsOrNull != null) v = get(Owner.FieldSettingsOrNull);
            var dp = Owner == null ? null : Owner.DataPresenter;
            if (v == null && dp != null && dp.FieldSettingsOrNull != null) v = get(dp.FieldSettingsOrNull);
            return v;
        }

        internal TRef ResolveRef<TRef>(Func<FieldSettings, TRef> get) where TRef : class
        {
            var v = SettingsOrNull == null ? null : get(SettingsOrNull);
            if (v == null && Owner != null && Owner.FieldSettingsOrNull != null) v = get(Owner.FieldSettingsOrNull);
            var dp = Owner == null ? null : Owner.DataPresenter;
            if (v == null && dp != null && dp.FieldSettingsOrNull != null) v = get(dp.FieldSettingsOrNull);
            return v;
        }

        /// <summary>AllowEdit from the field, layout or grid settings (true when none sets it).</summary>
        public bool AllowEditResolved { get { return ResolveNullable(s => s.AllowEdit) ?? true; } }

        internal bool AllowRecordFilteringResolved { get { return ResolveNullable(s => s.AllowRecordFiltering) ?? false; } }

        public double CellMaxWidthResolved { get { return ResolveNullable(s => s.CellMaxWidth) ?? double.PositiveInfinity; } }

        /// <summary>Width of the cells: Field.Width, else CellWidth / Width from the settings, else 100, kept within CellMinWidth..CellMaxWidth.</summary>
        public double CellWidthResolved
        {
            get
            {
                double w = Width.HasValue ? Width.Value.Value
                    : ResolveNullable(s => s.CellWidth) ?? (ResolveNullable(s => s.Width) ?? new FieldLength(DefaultCellWidth)).Value;
                double min = ResolveNullable(s => s.CellMinWidth) ?? 0;
                return Math.Min(Math.Max(w, min), CellMaxWidthResolved);
            }
        }

        /// <summary>Height of the label: FieldSettings.Height when set, else the label's own height setting, else 0 (nothing is measured here).</summary>
        public double LabelHeightResolved { get { return (ResolveNullable(s => s.Height) ?? new FieldLength(0)).Value; } }

        /// <summary>Sets Width to the widest text among the label and the cell values (7 px per character).</summary>
        public void PerformAutoSize()
        {
            int chars = Label == null ? 0 : Label.ToString().Length;
            var dp = Owner == null ? null : Owner.DataPresenter;
            if (dp != null)
                foreach (var r in dp.RecordManager.SortedRecords.Where(r => r.FieldLayout == Owner))
                {
                    var c = r.Cells[this];
                    var v = c == null ? null : c.Value;
                    if (v != null) chars = Math.Max(chars, v.ToString().Length);
                }
            Width = new FieldLength(chars * 7 + 10);
        }
    }

    /// <summary>A field whose cells hold their own values instead of reading the data item.</summary>
    public class UnboundField : Field
    {
        public UnboundField() { }
        public UnboundField(string name) : base(name) { }
    }

    public class FieldCollection : ObservableCollection<Field>
    {
        internal FieldCollection(FieldLayout owner) { Owner = owner; }
        internal FieldLayout Owner { get; private set; }
        internal int Version { get; private set; }

        /// <summary>The field with this name (case-insensitive when no exact match), or null.</summary>
        public Field this[string name]
        {
            get
            {
                return this.FirstOrDefault(f => f.Name == name)
                    ?? this.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            }
        }

        protected override void InsertItem(int index, Field item)
        {
            if (item == null) throw new ArgumentNullException("item");
            item.Owner = Owner;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, Field item)
        {
            this[index].Owner = null;
            item.Owner = Owner;
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Owner = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var f in this) f.Owner = null;
            base.ClearItems();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            Version++;
            base.OnCollectionChanged(e);
        }
    }

    public class FieldSettings : DependencyObject
    {
        public static readonly DependencyProperty AllowEditProperty = Dp.Reg<FieldSettings, bool?>("AllowEdit");
        public static readonly DependencyProperty AllowFixingProperty = Dp.Reg<FieldSettings, AllowFieldFixing?>("AllowFixing");
        public static readonly DependencyProperty AllowGroupByProperty = Dp.Reg<FieldSettings, bool?>("AllowGroupBy");
        public static readonly DependencyProperty AllowRecordFilteringProperty = Dp.Reg<FieldSettings, bool?>("AllowRecordFiltering");
        public static readonly DependencyProperty AllowSummariesProperty = Dp.Reg<FieldSettings, bool?>("AllowSummaries");
        public static readonly DependencyProperty CellClickActionProperty = Dp.Reg<FieldSettings, CellClickAction?>("CellClickAction");
        public static readonly DependencyProperty CellMaxWidthProperty = Dp.Reg<FieldSettings, double?>("CellMaxWidth");
        public static readonly DependencyProperty CellMinWidthProperty = Dp.Reg<FieldSettings, double?>("CellMinWidth");
        public static readonly DependencyProperty CellWidthProperty = Dp.Reg<FieldSettings, double?>("CellWidth");
        public static readonly DependencyProperty LabelWidthProperty = Dp.Reg<FieldSettings, double?>("LabelWidth");
        public static readonly DependencyProperty WidthProperty = Dp.Reg<FieldSettings, FieldLength?>("Width");
        public static readonly DependencyProperty HeightProperty = Dp.Reg<FieldSettings, FieldLength?>("Height");
        public static readonly DependencyProperty CellValuePresenterStyleProperty = Dp.Reg<FieldSettings, Style>("CellValuePresenterStyle");
        public static readonly DependencyProperty LabelPresenterStyleProperty = Dp.Reg<FieldSettings, Style>("LabelPresenterStyle");
        public static readonly DependencyProperty EditorStyleProperty = Dp.Reg<FieldSettings, Style>("EditorStyle");
        public static readonly DependencyProperty EditorTypeProperty = Dp.Reg<FieldSettings, Type>("EditorType");
        public static readonly DependencyProperty EditAsTypeProperty = Dp.Reg<FieldSettings, Type>("EditAsType");
        public static readonly DependencyProperty FilterOperatorDefaultValueProperty = Dp.Reg<FieldSettings, ComparisonOperator?>("FilterOperatorDefaultValue");
        public static readonly DependencyProperty GroupByModeProperty = Dp.Reg<FieldSettings, FieldGroupByMode?>("GroupByMode");
        public static readonly DependencyProperty LabelClickActionProperty = Dp.Reg<FieldSettings, LabelClickAction?>("LabelClickAction");
        public static readonly DependencyProperty LabelTextAlignmentProperty = Dp.Reg<FieldSettings, TextAlignment?>("LabelTextAlignment");
        public static readonly DependencyProperty SummaryDisplayAreaProperty = Dp.Reg<FieldSettings, SummaryDisplayAreas?>("SummaryDisplayArea");

        public bool? AllowEdit { get { return (bool?)GetValue(AllowEditProperty); } set { SetValue(AllowEditProperty, value); } }
        public AllowFieldFixing? AllowFixing { get { return (AllowFieldFixing?)GetValue(AllowFixingProperty); } set { SetValue(AllowFixingProperty, value); } }
        public bool? AllowGroupBy { get { return (bool?)GetValue(AllowGroupByProperty); } set { SetValue(AllowGroupByProperty, value); } }
        public bool? AllowRecordFiltering { get { return (bool?)GetValue(AllowRecordFilteringProperty); } set { SetValue(AllowRecordFilteringProperty, value); } }
        public bool? AllowSummaries { get { return (bool?)GetValue(AllowSummariesProperty); } set { SetValue(AllowSummariesProperty, value); } }
        public CellClickAction? CellClickAction { get { return (CellClickAction?)GetValue(CellClickActionProperty); } set { SetValue(CellClickActionProperty, value); } }
        public double? CellMaxWidth { get { return (double?)GetValue(CellMaxWidthProperty); } set { SetValue(CellMaxWidthProperty, value); } }
        public double? CellMinWidth { get { return (double?)GetValue(CellMinWidthProperty); } set { SetValue(CellMinWidthProperty, value); } }
        public double? CellWidth { get { return (double?)GetValue(CellWidthProperty); } set { SetValue(CellWidthProperty, value); } }
        public double? LabelWidth { get { return (double?)GetValue(LabelWidthProperty); } set { SetValue(LabelWidthProperty, value); } }
        public FieldLength? Width { get { return (FieldLength?)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public FieldLength? Height { get { return (FieldLength?)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public Style CellValuePresenterStyle { get { return (Style)GetValue(CellValuePresenterStyleProperty); } set { SetValue(CellValuePresenterStyleProperty, value); } }
        public Style LabelPresenterStyle { get { return (Style)GetValue(LabelPresenterStyleProperty); } set { SetValue(LabelPresenterStyleProperty, value); } }
        public Style EditorStyle { get { return (Style)GetValue(EditorStyleProperty); } set { SetValue(EditorStyleProperty, value); } }
        public Type EditorType { get { return (Type)GetValue(EditorTypeProperty); } set { SetValue(EditorTypeProperty, value); } }
        public Type EditAsType { get { return (Type)GetValue(EditAsTypeProperty); } set { SetValue(EditAsTypeProperty, value); } }
        public ComparisonOperator? FilterOperatorDefaultValue { get { return (ComparisonOperator?)GetValue(FilterOperatorDefaultValueProperty); } set { SetValue(FilterOperatorDefaultValueProperty, value); } }
        public FieldGroupByMode? GroupByMode { get { return (FieldGroupByMode?)GetValue(GroupByModeProperty); } set { SetValue(GroupByModeProperty, value); } }
        public LabelClickAction? LabelClickAction { get { return (LabelClickAction?)GetValue(LabelClickActionProperty); } set { SetValue(LabelClickActionProperty, value); } }
        public TextAlignment? LabelTextAlignment { get { return (TextAlignment?)GetValue(LabelTextAlignmentProperty); } set { SetValue(LabelTextAlignmentProperty, value); } }
        public SummaryDisplayAreas? SummaryDisplayArea { get { return (SummaryDisplayAreas?)GetValue(SummaryDisplayAreaProperty); } set { SetValue(SummaryDisplayAreaProperty, value); } }
    }

    public class FieldLayoutSettings : DependencyObject
    {
        public static readonly DependencyProperty AddNewRecordLocationProperty = Dp.Reg<FieldLayoutSettings, AddNewRecordLocation?>("AddNewRecordLocation");
        public static readonly DependencyProperty AllowAddNewProperty = Dp.Reg<FieldLayoutSettings, bool?>("AllowAddNew");
        public static readonly DependencyProperty AllowClipboardOperationsProperty = Dp.Reg<FieldLayoutSettings, AllowClipboardOperations?>("AllowClipboardOperations");
        public static readonly DependencyProperty AllowDeleteProperty = Dp.Reg<FieldLayoutSettings, bool?>("AllowDelete");
        public static readonly DependencyProperty AllowFieldMovingProperty = Dp.Reg<FieldLayoutSettings, AllowFieldMoving?>("AllowFieldMoving");
        public static readonly DependencyProperty AllowRecordFixingProperty = Dp.Reg<FieldLayoutSettings, AllowRecordFixing?>("AllowRecordFixing");
        public static readonly DependencyProperty AutoGenerateFieldsProperty = Dp.Reg<FieldLayoutSettings, bool?>("AutoGenerateFields");
        public static readonly DependencyProperty DataRecordCellAreaStyleProperty = Dp.Reg<FieldLayoutSettings, Style>("DataRecordCellAreaStyle");
        public static readonly DependencyProperty HeaderPlacementInGroupByProperty = Dp.Reg<FieldLayoutSettings, HeaderPlacementInGroupBy?>("HeaderPlacementInGroupBy");
        public static readonly DependencyProperty HeaderPrefixAreaStyleProperty = Dp.Reg<FieldLayoutSettings, Style>("HeaderPrefixAreaStyle");
        public static readonly DependencyProperty HighlightAlternateRecordsProperty = Dp.Reg<FieldLayoutSettings, bool?>("HighlightAlternateRecords");
        public static readonly DependencyProperty RecordSelectorExtentProperty = Dp.Reg<FieldLayoutSettings, double?>("RecordSelectorExtent");
        public static readonly DependencyProperty RecordSelectorStyleProperty = Dp.Reg<FieldLayoutSettings, Style>("RecordSelectorStyle");
        public static readonly DependencyProperty SelectionTypeRecordProperty = Dp.Reg<FieldLayoutSettings, SelectionType?>("SelectionTypeRecord");

        public AddNewRecordLocation? AddNewRecordLocation { get { return (AddNewRecordLocation?)GetValue(AddNewRecordLocationProperty); } set { SetValue(AddNewRecordLocationProperty, value); } }
        public bool? AllowAddNew { get { return (bool?)GetValue(AllowAddNewProperty); } set { SetValue(AllowAddNewProperty, value); } }
        public AllowClipboardOperations? AllowClipboardOperations { get { return (AllowClipboardOperations?)GetValue(AllowClipboardOperationsProperty); } set { SetValue(AllowClipboardOperationsProperty, value); } }
        public bool? AllowDelete { get { return (bool?)GetValue(AllowDeleteProperty); } set { SetValue(AllowDeleteProperty, value); } }
        public AllowFieldMoving? AllowFieldMoving { get { return (AllowFieldMoving?)GetValue(AllowFieldMovingProperty); } set { SetValue(AllowFieldMovingProperty, value); } }
        public AllowRecordFixing? AllowRecordFixing { get { return (AllowRecordFixing?)GetValue(AllowRecordFixingProperty); } set { SetValue(AllowRecordFixingProperty, value); } }
        public bool? AutoGenerateFields { get { return (bool?)GetValue(AutoGenerateFieldsProperty); } set { SetValue(AutoGenerateFieldsProperty, value); } }
        public Style DataRecordCellAreaStyle { get { return (Style)GetValue(DataRecordCellAreaStyleProperty); } set { SetValue(DataRecordCellAreaStyleProperty, value); } }
        public HeaderPlacementInGroupBy? HeaderPlacementInGroupBy { get { return (HeaderPlacementInGroupBy?)GetValue(HeaderPlacementInGroupByProperty); } set { SetValue(HeaderPlacementInGroupByProperty, value); } }
        public Style HeaderPrefixAreaStyle { get { return (Style)GetValue(HeaderPrefixAreaStyleProperty); } set { SetValue(HeaderPrefixAreaStyleProperty, value); } }
        public bool? HighlightAlternateRecords { get { return (bool?)GetValue(HighlightAlternateRecordsProperty); } set { SetValue(HighlightAlternateRecordsProperty, value); } }
        public double? RecordSelectorExtent { get { return (double?)GetValue(RecordSelectorExtentProperty); } set { SetValue(RecordSelectorExtentProperty, value); } }
        public Style RecordSelectorStyle { get { return (Style)GetValue(RecordSelectorStyleProperty); } set { SetValue(RecordSelectorStyleProperty, value); } }
        public SelectionType? SelectionTypeRecord { get { return (SelectionType?)GetValue(SelectionTypeRecordProperty); } set { SetValue(SelectionTypeRecordProperty, value); } }
    }

    [ContentProperty("Fields")]
    public class FieldLayout : DependencyObject
    {
        public static readonly DependencyProperty SettingsProperty = Dp.Reg<FieldLayout, FieldLayoutSettings>("Settings");
        public static readonly DependencyProperty FieldSettingsProperty = Dp.Reg<FieldLayout, FieldSettings>("FieldSettings");

        private FilterRecord filterRecord;

        public FieldLayout()
        {
            Fields = new FieldCollection(this);
            SortedFields = new FieldSortDescriptionCollection();
            SummaryDefinitions = new SummaryDefinitionCollection();
            RecordFilters = new RecordFilterCollection(this);
            Fields.CollectionChanged += (s, e) => OnLayoutChanged(false);
            SortedFields.CollectionChanged += (s, e) => OnLayoutChanged(true);
            RecordFilters.Changed += (s, e) => { if (DataPresenter != null) DataPresenter.OnRecordFiltersChanged(this); };
        }

        public FieldCollection Fields { get; }
        public FieldSortDescriptionCollection SortedFields { get; }
        public SummaryDefinitionCollection SummaryDefinitions { get; }
        public RecordFilterCollection RecordFilters { get; }
        public DataPresenterBase DataPresenter { get; internal set; }
        public object Key { get; set; }

        public FieldLayoutSettings Settings
        {
            get
            {
                var s = (FieldLayoutSettings)GetValue(SettingsProperty);
                if (s == null) { s = new FieldLayoutSettings(); SetValue(SettingsProperty, s); }
                return s;
            }
            set { SetValue(SettingsProperty, value); }
        }

        public FieldSettings FieldSettings
        {
            get
            {
                var s = (FieldSettings)GetValue(FieldSettingsProperty);
                if (s == null) { s = new FieldSettings(); SetValue(FieldSettingsProperty, s); }
                return s;
            }
            set { SetValue(FieldSettingsProperty, value); }
        }

        internal FieldLayoutSettings SettingsOrNull { get { return (FieldLayoutSettings)GetValue(SettingsProperty); } }
        internal FieldSettings FieldSettingsOrNull { get { return (FieldSettings)GetValue(FieldSettingsProperty); } }

        /// <summary>Set once the layout has been bound to data and FieldLayoutInitialized raised.</summary>
        internal bool IsInitialized { get; set; }
        internal bool InitializedEventPending { get; set; }

        internal T? ResolveLayout<T>(Func<FieldLayoutSettings, T?> get) where T : struct
        {
            var v = SettingsOrNull == null ? null : get(SettingsOrNull);
            if (v == null && DataPresenter != null && DataPresenter.FieldLayoutSettingsOrNull != null) v = get(DataPresenter.FieldLayoutSettingsOrNull);
            return v;
        }

        internal bool AutoGenerateFieldsResolved { get { return ResolveLayout(s => s.AutoGenerateFields) ?? true; } }
        internal bool AllowDeleteResolved { get { return ResolveLayout(s => s.AllowDelete) ?? true; } }

        /// <summary>The filter row of this layout; it exists when record filtering is allowed on any field.</summary>
        internal FilterRecord FilterRecordIfAllowed
        {
            get
            {
                if (!Fields.Any(f => f.AllowRecordFilteringResolved)) return null;
                if (filterRecord == null) filterRecord = new FilterRecord(this);
                return filterRecord;
            }
        }

        private SummaryRecord summaryRecord;

        /// <summary>The summary row shown under the records of the grid when the layout has summary definitions.</summary>
        internal SummaryRecord SummaryRecordIfAny
        {
            get
            {
                if (SummaryDefinitions.Count == 0 || DataPresenter == null) return null;
                if (summaryRecord == null) summaryRecord = new SummaryRecord(this, DataPresenter.Records);
                return summaryRecord;
            }
        }

        private void OnLayoutChanged(bool sortOnly)
        {
            if (DataPresenter != null) DataPresenter.RecordManager.Invalidate(sortOnly);
        }
    }

    public class FieldLayoutCollection : ObservableCollection<FieldLayout>
    {
        internal FieldLayoutCollection(DataPresenterBase owner) { DataPresenter = owner; }

        public DataPresenterBase DataPresenter { get; }

        protected override void InsertItem(int index, FieldLayout item)
        {
            if (item == null) throw new ArgumentNullException("item");
            var auto = DataPresenter.AutoLayout;
            if (auto != null && item != auto)
            {
                DataPresenter.AutoLayout = null;
                int i = IndexOf(auto);
                if (i >= 0) { RemoveItem(i); if (i < index) index--; }
            }
            item.DataPresenter = DataPresenter;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, FieldLayout item)
        {
            this[index].DataPresenter = null;
            item.DataPresenter = DataPresenter;
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].DataPresenter = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var l in this) l.DataPresenter = null;
            base.ClearItems();
        }
    }

    public class FieldSortDescription : DependencyObject
    {
        public static readonly DependencyProperty FieldNameProperty = Dp.Reg<FieldSortDescription, string>("FieldName");
        public static readonly DependencyProperty DirectionProperty = Dp.Reg<FieldSortDescription, ListSortDirection>("Direction");
        public static readonly DependencyProperty IsGroupByProperty = Dp.Reg<FieldSortDescription, bool>("IsGroupBy");

        public FieldSortDescription() { }
        public FieldSortDescription(string fieldName, ListSortDirection direction, bool isGroupBy)
        {
            FieldName = fieldName; Direction = direction; IsGroupBy = isGroupBy;
        }

        public string FieldName { get { return (string)GetValue(FieldNameProperty); } set { SetValue(FieldNameProperty, value); } }
        public ListSortDirection Direction { get { return (ListSortDirection)GetValue(DirectionProperty); } set { SetValue(DirectionProperty, value); } }
        public bool IsGroupBy { get { return (bool)GetValue(IsGroupByProperty); } set { SetValue(IsGroupByProperty, value); } }
    }

    public class FieldSortDescriptionCollection : ObservableCollection<FieldSortDescription>
    {
    }
}
