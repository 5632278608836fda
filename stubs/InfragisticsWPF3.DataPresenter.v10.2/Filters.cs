// Stand-in for the Infragistics WPF DataPresenter library (InfragisticsWPF3.DataPresenter.v10.2),
// written for this project because the library is not available here.
// Record filters: per-field condition groups that hide the records whose cell value does not match.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;

namespace Infragistics.Windows.DataPresenter
{
    public class RecordFilter
    {
        private Field field;
        private string fieldName;

        public RecordFilter()
        {
            Conditions = new ConditionGroup();
            Conditions.CollectionChanged += (s, e) => RaiseChanged();
            ((INotifyPropertyChanged)Conditions).PropertyChanged += (s, e) => RaiseChanged();
        }

        public RecordFilter(Field field) : this() { Field = field; }

        /// <summary>The conditions a cell value must meet, joined with Conditions.LogicalOperator.</summary>
        public ConditionGroup Conditions { get; }

        public Field Field
        {
            get { return field; }
            set { field = value; if (value != null) fieldName = value.Name; RaiseChanged(); }
        }

        public string FieldName
        {
            get { return field != null ? field.Name : fieldName; }
            set { fieldName = value; if (field != null && field.Name != value) field = null; RaiseChanged(); }
        }

        internal event EventHandler Changed;

        private void RaiseChanged()
        {
            var h = Changed;
            if (h != null) h(this, EventArgs.Empty);
        }
    }

    public class RecordFilterCollection : ObservableCollection<RecordFilter>
    {
        private readonly FieldLayout owner;

        internal RecordFilterCollection(FieldLayout owner) { this.owner = owner; }

        internal event EventHandler Changed;

        /// <summary>The filter of the named field; one is created (empty) the first time a field is asked for.</summary>
        public RecordFilter this[string fieldName]
        {
            get
            {
                var rf = this.FirstOrDefault(f => string.Equals(f.FieldName, fieldName, StringComparison.OrdinalIgnoreCase));
                if (rf != null) return rf;
                var field = owner.Fields[fieldName];
                rf = field != null ? new RecordFilter(field) : new RecordFilter { FieldName = fieldName };
                Add(rf);
                return rf;
            }
        }

        public RecordFilter this[Field field] { get { return this[field.Name]; } }

        protected override void InsertItem(int index, RecordFilter item)
        {
            if (item == null) throw new ArgumentNullException("item");
            if (item.Field == null && item.FieldName != null) item.Field = owner.Fields[item.FieldName];
            item.Changed += OnFilterChanged;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Changed -= OnFilterChanged;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var f in this) f.Changed -= OnFilterChanged;
            base.ClearItems();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            // Adding or removing an empty filter changes nothing that is shown.
            bool matters = e.Action == NotifyCollectionChangedAction.Reset
                || (e.NewItems != null && e.NewItems.OfType<RecordFilter>().Any(f => f.Conditions.Count > 0))
                || (e.OldItems != null && e.OldItems.OfType<RecordFilter>().Any(f => f.Conditions.Count > 0));
            if (matters) OnFilterChanged(this, EventArgs.Empty);
        }

        private void OnFilterChanged(object sender, EventArgs e)
        {
            var h = Changed;
            if (h != null) h(sender, e);
        }
    }

    /// <summary>An entry of the filter drop-down of a field: a condition and the text shown for it.</summary>
    public class FilterDropDownItem : ComboBoxDataItem
    {
        public FilterDropDownItem(ICondition condition, string displayText) : base(condition, displayText) { }
    }
}
