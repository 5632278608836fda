// Stand-in for the Infragistics WPF 10.2 editors assembly, written for this project because the library is not available here.
// Combo editor and its item types. The list comes from ItemsSource, else from ItemsProvider (its ItemsSource or
// Items), else from Items. An item's value is ComboBoxDataItem/ComboEditorItem.Value or the ValuePath property
// (item itself without one); its text is DisplayText or the DisplayMemberPath property (ToString() without one).
// Selecting an item sets Value; setting Value selects the first item with an equal value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Windows.Editors
{
    public enum ComboOverflowMode { Default, AutoRecycle }
    public enum ComboSelectionChangedMode { OnCommit, SelectionChanged }

    public class ComboBoxDataItem : INotifyPropertyChanged
    {
        private object value;
        private string displayText;
        private object tag;

        public ComboBoxDataItem() { }

        public ComboBoxDataItem(object value, string displayText)
        {
            this.value = value;
            this.displayText = displayText;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Value
        {
            get { return value; }
            set { this.value = value; OnPropertyChanged("Value"); }
        }

        public string DisplayText
        {
            get { return displayText; }
            set { displayText = value; OnPropertyChanged("DisplayText"); }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; OnPropertyChanged("Tag"); }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler h = PropertyChanged;
            if (h != null) h(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            return displayText ?? (value == null ? string.Empty : value.ToString());
        }
    }

    // Item declared inside XamComboEditor.Items. It is a content element so that DynamicResource works on DisplayText.
    public class ComboEditorItem : FrameworkContentElement
    {
        public static readonly DependencyProperty DisplayTextProperty = DependencyProperty.Register("DisplayText", typeof(string), typeof(ComboEditorItem));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(ComboEditorItem));
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(ComboEditorItem),
            new FrameworkPropertyMetadata(KnownBoxes.FalseBox));

        public string DisplayText
        {
            get { return (string)GetValue(DisplayTextProperty); }
            set { SetValue(DisplayTextProperty, value); }
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        // An item with IsSelected true is selected when the editor gets its items.
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public override string ToString() { return DisplayText ?? (Value == null ? string.Empty : Value.ToString()); }
    }

    // A list for one or more combo editors: Items, or ItemsSource when it is set.
    [System.Windows.Markup.ContentProperty("Items")]
    public class ComboBoxItemsProvider : DependencyObject
    {
        private readonly ObservableCollection<object> items = new ObservableCollection<object>();

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ComboBoxItemsProvider),
            new PropertyMetadata(null, OnListChanged));
        public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(ComboBoxItemsProvider),
            new PropertyMetadata(null, OnListChanged));
        public static readonly DependencyProperty ValuePathProperty = DependencyProperty.Register("ValuePath", typeof(string), typeof(ComboBoxItemsProvider),
            new PropertyMetadata(null, OnListChanged));

        private readonly ListWatcher sourceWatcher;

        public ComboBoxItemsProvider()
        {
            items.CollectionChanged += delegate { RaiseChanged(); };
            sourceWatcher = new ListWatcher(RaiseChanged);
        }

        internal event EventHandler Changed;

        public ObservableCollection<object> Items { get { return items; } }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        public string ValuePath
        {
            get { return (string)GetValue(ValuePathProperty); }
            set { SetValue(ValuePathProperty, value); }
        }

        internal IEnumerable List { get { return ItemsSource ?? items; } }

        private static void OnListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ComboBoxItemsProvider p = (ComboBoxItemsProvider)d;
            if (e.Property == ItemsSourceProperty) p.sourceWatcher.Watch(e.NewValue);
            p.RaiseChanged();
        }

        private void RaiseChanged()
        {
            EventHandler h = Changed;
            if (h != null) h(this, EventArgs.Empty);
        }
    }

    // Follows one list at a time and calls back when it reports a change (INotifyCollectionChanged, or IBindingList
    // such as DataView).
    internal sealed class ListWatcher
    {
        private readonly Action changed;
        private object list;

        internal ListWatcher(Action changed) { this.changed = changed; }

        internal void Watch(object newList)
        {
            INotifyCollectionChanged ncc = list as INotifyCollectionChanged;
            IBindingList bl = list as IBindingList;
            if (ncc != null) ncc.CollectionChanged -= OnCollectionChanged;
            else if (bl != null) bl.ListChanged -= OnListChanged;
            list = newList;
            ncc = list as INotifyCollectionChanged;
            bl = list as IBindingList;
            if (ncc != null) ncc.CollectionChanged += OnCollectionChanged;
            else if (bl != null) bl.ListChanged += OnListChanged;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) { changed(); }
        private void OnListChanged(object sender, ListChangedEventArgs e) { changed(); }
    }

    public class XamComboEditor : TextEditorBase
    {
        private readonly ObservableCollection<object> items = new ObservableCollection<object>();
        private List<object> list = new List<object>();
        private int selecting;
        private ComboBox site;

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(XamComboEditor),
            new FrameworkPropertyMetadata(null, OnItemsSourceChanged));
        public static readonly DependencyProperty ItemsProviderProperty = DependencyProperty.Register("ItemsProvider", typeof(ComboBoxItemsProvider), typeof(XamComboEditor),
            new FrameworkPropertyMetadata(null, OnItemsProviderChanged));
        public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(XamComboEditor),
            new FrameworkPropertyMetadata(null, OnPathChanged));
        public static readonly DependencyProperty ValuePathProperty = DependencyProperty.Register("ValuePath", typeof(string), typeof(XamComboEditor),
            new FrameworkPropertyMetadata(null, OnPathChanged));
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(XamComboEditor),
            new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedIndexChanged));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(XamComboEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemPropertyChanged));
        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(XamComboEditor),
            new FrameworkPropertyMetadata(KnownBoxes.FalseBox));
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(XamComboEditor),
            new FrameworkPropertyMetadata(KnownBoxes.FalseBox, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsDropDownOpenChanged));
        public static readonly DependencyProperty MaxDropDownWidthProperty = DependencyProperty.Register("MaxDropDownWidth", typeof(double), typeof(XamComboEditor),
            new FrameworkPropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty OverflowModeProperty = DependencyProperty.Register("OverflowMode", typeof(ComboOverflowMode), typeof(XamComboEditor),
            new FrameworkPropertyMetadata(ComboOverflowMode.Default));
        public static readonly DependencyProperty SelectionChangedModeProperty = DependencyProperty.Register("SelectionChangedMode", typeof(ComboSelectionChangedMode), typeof(XamComboEditor),
            new FrameworkPropertyMetadata(ComboSelectionChangedMode.OnCommit));
        public static readonly DependencyProperty VirtualModeRecordCountProperty = DependencyProperty.Register("VirtualModeRecordCount", typeof(int), typeof(XamComboEditor),
            new FrameworkPropertyMetadata(0));

        public static readonly RoutedEvent SelectedItemChangedEvent = EventManager.RegisterRoutedEvent("SelectedItemChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(XamComboEditor));
        public static readonly RoutedEvent DropDownOpenedEvent = EventManager.RegisterRoutedEvent("DropDownOpened", RoutingStrategy.Bubble,
            typeof(EventHandler<RoutedEventArgs>), typeof(XamComboEditor));
        public static readonly RoutedEvent DropDownClosedEvent = EventManager.RegisterRoutedEvent("DropDownClosed", RoutingStrategy.Bubble,
            typeof(EventHandler<RoutedEventArgs>), typeof(XamComboEditor));

        static XamComboEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(XamComboEditor), new FrameworkPropertyMetadata(typeof(XamComboEditor)));
            ValueTypeProperty.OverrideMetadata(typeof(XamComboEditor), new FrameworkPropertyMetadata(typeof(object)));
        }

        private readonly ListWatcher sourceWatcher;

        public XamComboEditor()
        {
            items.CollectionChanged += OnItemsCollectionChanged;
            sourceWatcher = new ListWatcher(RefreshList);
        }

        // Items declared directly in the editor; used when neither ItemsSource nor ItemsProvider is set.
        public ObservableCollection<object> Items { get { return items; } }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public ComboBoxItemsProvider ItemsProvider
        {
            get { return (ComboBoxItemsProvider)GetValue(ItemsProviderProperty); }
            set { SetValue(ItemsProviderProperty, value); }
        }

        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        public string ValuePath
        {
            get { return (string)GetValue(ValuePathProperty); }
            set { SetValue(ValuePathProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        public double MaxDropDownWidth
        {
            get { return (double)GetValue(MaxDropDownWidthProperty); }
            set { SetValue(MaxDropDownWidthProperty, value); }
        }

        public ComboOverflowMode OverflowMode
        {
            get { return (ComboOverflowMode)GetValue(OverflowModeProperty); }
            set { SetValue(OverflowModeProperty, value); }
        }

        public ComboSelectionChangedMode SelectionChangedMode
        {
            get { return (ComboSelectionChangedMode)GetValue(SelectionChangedModeProperty); }
            set { SetValue(SelectionChangedModeProperty, value); }
        }

        public int VirtualModeRecordCount
        {
            get { return (int)GetValue(VirtualModeRecordCountProperty); }
            set { SetValue(VirtualModeRecordCountProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> SelectedItemChanged
        {
            add { AddHandler(SelectedItemChangedEvent, value); }
            remove { RemoveHandler(SelectedItemChangedEvent, value); }
        }

        public event EventHandler<RoutedEventArgs> DropDownOpened
        {
            add { AddHandler(DropDownOpenedEvent, value); }
            remove { RemoveHandler(DropDownOpenedEvent, value); }
        }

        public event EventHandler<RoutedEventArgs> DropDownClosed
        {
            add { AddHandler(DropDownClosedEvent, value); }
            remove { RemoveHandler(DropDownClosedEvent, value); }
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                List<object> children = new List<object>();
                IEnumerator e = base.LogicalChildren;
                if (e != null) while (e.MoveNext()) children.Add(e.Current);
                foreach (object o in items) if (o is FrameworkContentElement || o is FrameworkElement) children.Add(o);
                return children.GetEnumerator();
            }
        }

        private string EffectiveValuePath
        {
            get { return !string.IsNullOrEmpty(ValuePath) ? ValuePath : (ItemsProvider != null ? ItemsProvider.ValuePath : null); }
        }

        private string EffectiveDisplayMemberPath
        {
            get { return !string.IsNullOrEmpty(DisplayMemberPath) ? DisplayMemberPath : (ItemsProvider != null ? ItemsProvider.DisplayMemberPath : null); }
        }

        internal object GetItemValue(object item)
        {
            ComboBoxDataItem di = item as ComboBoxDataItem;
            if (di != null) return di.Value;
            ComboEditorItem ei = item as ComboEditorItem;
            if (ei != null) return ei.Value;
            string path = EffectiveValuePath;
            return string.IsNullOrEmpty(path) ? item : ReadPath(item, path);
        }

        internal string GetItemText(object item)
        {
            if (item == null) return string.Empty;
            ComboBoxDataItem di = item as ComboBoxDataItem;
            if (di != null) return di.DisplayText ?? string.Empty;
            ComboEditorItem ei = item as ComboEditorItem;
            if (ei != null) return ei.DisplayText ?? string.Empty;
            string path = EffectiveDisplayMemberPath;
            object text = string.IsNullOrEmpty(path) ? item : ReadPath(item, path);
            return text == null || text is DBNull ? string.Empty : Convert.ToString(text, Provider);
        }

        // Reads a dotted property path; works for DataRowView columns through TypeDescriptor.
        private static object ReadPath(object item, string path)
        {
            object o = item;
            foreach (string part in path.Split('.'))
            {
                if (o == null) return null;
                PropertyDescriptor pd = TypeDescriptor.GetProperties(o).Find(part.Trim(), true);
                if (pd == null) return null;
                o = pd.GetValue(o);
            }
            return o;
        }

        private int IndexOfValue(object value)
        {
            if (value == null || value is DBNull) return -1;
            for (int i = 0; i < list.Count; i++)
                if (ValuesEqual(GetItemValue(list[i]), value)) return i;
            return -1;
        }

        private bool ValuesEqual(object a, object b)
        {
            if (a is DBNull) a = null;
            if (b is DBNull) b = null;
            if (a == null || b == null) return a == b;
            if (a.Equals(b)) return true;
            if (Utilities.IsNumericType(a.GetType()) && Utilities.IsNumericType(b.GetType()))
                return Convert.ToDecimal(a, CultureInfo.InvariantCulture) == Convert.ToDecimal(b, CultureInfo.InvariantCulture);
            return string.Equals(Convert.ToString(a, CultureInfo.InvariantCulture).Trim(), Convert.ToString(b, CultureInfo.InvariantCulture).Trim(), StringComparison.Ordinal);
        }

        // Re-reads the list and keeps the selection: the same item if still there, else the item matching Value,
        // else the pending SelectedIndex, else an item marked IsSelected.
        private void RefreshList()
        {
            IEnumerable source = ItemsSource ?? (ItemsProvider != null ? ItemsProvider.List : items);
            List<object> newList = new List<object>();
            if (source != null) foreach (object o in source) newList.Add(o);
            list = newList;

            object current = SelectedItem;
            int index = current != null ? list.IndexOf(current) : -1;
            if (index < 0) index = IndexOfValue(Value);
            if (index < 0 && (Value == null || Value is DBNull) && SelectedIndex >= 0 && SelectedIndex < list.Count) index = SelectedIndex;
            if (index < 0 && (Value == null || Value is DBNull))
                for (int i = 0; i < list.Count; i++)
                {
                    ComboEditorItem ei = list[i] as ComboEditorItem;
                    if (ei != null && ei.IsSelected) { index = i; break; }
                }
            bool setValue = index >= 0 && (Value == null || Value is DBNull);
            if (index >= 0 || current != null) Select(index, setValue);
            SyncTextFromValue();
            UpdateSite();
        }

        // The template's ComboBox (PART_FocusSite) shows the list and reports the user's choice.
        protected override void OnFocusSiteChanged()
        {
            base.OnFocusSiteChanged();
            if (site != null) site.SelectionChanged -= OnSiteSelectionChanged;
            site = FocusSite as ComboBox;
            if (site != null) site.SelectionChanged += OnSiteSelectionChanged;
            UpdateSite();
        }

        private void UpdateSite()
        {
            if (site == null) return;
            selecting++;
            try
            {
                bool dataItems = list.Count > 0 && (list[0] is ComboBoxDataItem || list[0] is ComboEditorItem);
                site.DisplayMemberPath = dataItems ? null : EffectiveDisplayMemberPath;
                if (site.ItemsSource != list) site.ItemsSource = list;
                site.SelectedIndex = SelectedIndex < list.Count ? SelectedIndex : -1;
            }
            finally { selecting--; }
        }

        private void OnSiteSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            if (selecting == 0) Select(site.SelectedIndex, true);
        }

        private void Select(int index, bool setValue)
        {
            object item = index >= 0 && index < list.Count ? list[index] : null;
            object old = SelectedItem;
            selecting++;
            try
            {
                SetCurrentValue(SelectedIndexProperty, item == null ? -1 : index);
                SetCurrentValue(SelectedItemProperty, item);
                if (setValue) SetCurrentValue(ValueProperty, item == null ? null : GetItemValue(item));
            }
            finally { selecting--; }
            UpdateSite();
            if (!Equals(old, item))
                RaiseEvent(new RoutedPropertyChangedEventArgs<object>(old, item, SelectedItemChangedEvent));
        }

        internal override void OnValueSet(object oldValue, object newValue)
        {
            base.OnValueSet(oldValue, newValue);
            if (selecting > 0) return;
            int index = IndexOfValue(newValue);
            if (index != SelectedIndex || (index >= 0 && !Equals(list[index], SelectedItem))) Select(index, false);
        }

        internal override string ConvertValueToText(object value)
        {
            object selected = SelectedItem;
            if (selected != null && ValuesEqual(GetItemValue(selected), value)) return GetItemText(selected);
            int index = IndexOfValue(value);
            if (index >= 0) return GetItemText(list[index]);
            return base.ConvertValueToText(value);
        }

        // Typed text selects the item with that text; other text is accepted only when IsEditable.
        internal override bool TryConvertTextToValue(string text, out object value)
        {
            for (int i = 0; i < list.Count; i++)
                if (string.Equals(GetItemText(list[i]), text, StringComparison.CurrentCultureIgnoreCase))
                {
                    value = GetItemValue(list[i]);
                    return true;
                }
            if (string.IsNullOrEmpty(text)) { value = null; return true; }
            if (!IsEditable) { value = null; return false; }
            return base.TryConvertTextToValue(text, out value);
        }

        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null) foreach (object o in e.OldItems) if (o is FrameworkContentElement || o is FrameworkElement) RemoveLogicalChild(o);
            if (e.NewItems != null) foreach (object o in e.NewItems) if (o is FrameworkContentElement || o is FrameworkElement) AddLogicalChild(o);
            if (ItemsSource == null && ItemsProvider == null) RefreshList();
        }

        private void OnListContentChanged(object sender, EventArgs e) { RefreshList(); }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            XamComboEditor c = (XamComboEditor)d;
            c.sourceWatcher.Watch(e.NewValue);
            c.RefreshList();
        }

        private static void OnItemsProviderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            XamComboEditor c = (XamComboEditor)d;
            ComboBoxItemsProvider oldP = e.OldValue as ComboBoxItemsProvider, newP = e.NewValue as ComboBoxItemsProvider;
            if (oldP != null) oldP.Changed -= c.OnListContentChanged;
            if (newP != null) newP.Changed += c.OnListContentChanged;
            c.RefreshList();
        }

        private static void OnPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((XamComboEditor)d).RefreshList();
        }

        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            XamComboEditor c = (XamComboEditor)d;
            if (c.selecting > 0) return;
            int index = (int)e.NewValue;
            // An index beyond the list is kept and applied when the items arrive.
            if (index >= c.list.Count) return;
            c.Select(index, true);
        }

        private static void OnSelectedItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            XamComboEditor c = (XamComboEditor)d;
            if (c.selecting > 0) return;
            c.Select(e.NewValue == null ? -1 : c.list.IndexOf(e.NewValue), true);
        }

        private static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            XamComboEditor c = (XamComboEditor)d;
            c.RaiseEvent(new RoutedEventArgs((bool)e.NewValue ? DropDownOpenedEvent : DropDownClosedEvent, c));
        }
    }
}
