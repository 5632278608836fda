using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace JalroTra
{
    /// <summary>
    /// The value list and the numeric range of a MaskedTextBox. With Items the box accepts only
    /// the items' values (typed from their first character on) and shows the chosen item's text
    /// as its tool tip; with MinValue/MaxValue a number typed outside the range is refused.
    /// </summary>
    [ContentProperty("Items")]
    public partial class MaskedTextBox
    {
        private TextBoxItemCollection _items;

        /// <summary>
        /// The values the box accepts, each with its text. In XAML either TextBoxItem children or
        /// one string "value;text;value;text".
        /// </summary>
        public TextBoxItemCollection Items
        {
            get
            {
                if (_items == null)
                    Items = new TextBoxItemCollection();
                return _items;
            }
            set
            {
                if (_items != null)
                    _items.CollectionChanged -= Items_CollectionChanged;
                _items = value;
                if (_items != null)
                    _items.CollectionChanged += Items_CollectionChanged;
                UpdateItemToolTip();
            }
        }

        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateItemToolTip();
        }

        /// <summary>
        /// How the items show in the tool tip: 0 shows the text of the item whose value is in the
        /// box; any other value lists every item as "value - text".
        /// </summary>
        public static readonly DependencyProperty MethodDisplayProperty = DependencyProperty.Register("MethodDisplay",
            typeof(int), typeof(MaskedTextBox), new UIPropertyMetadata(0, (d, e) => ((MaskedTextBox)d).UpdateItemToolTip()));

        public int MethodDisplay
        {
            get { return (int)GetValue(MethodDisplayProperty); }
            set { SetValue(MethodDisplayProperty, value); }
        }

        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue",
            typeof(double?), typeof(MaskedTextBox), new UIPropertyMetadata(null));

        /// <summary>The smallest number the box accepts; null for no lower bound.</summary>
        public double? MinValue
        {
            get { return (double?)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue",
            typeof(double?), typeof(MaskedTextBox), new UIPropertyMetadata(null));

        /// <summary>The largest number the box accepts; null for no upper bound.</summary>
        public double? MaxValue
        {
            get { return (double?)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            string text = Text ?? "";
            int start = Math.Min(SelectionStart, text.Length);
            int length = Math.Min(SelectionLength, text.Length - start);
            string next = text.Remove(start, length).Insert(start, e.Text);
            if (!Accepts(next))
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewTextInput(e);
        }

        protected override void OnValueChanged(object previousValue, object currentValue)
        {
            base.OnValueChanged(previousValue, currentValue);
            UpdateItemToolTip();
        }

        private bool Accepts(string text)
        {
            if (_items != null && _items.Count > 0
                && !_items.Any(i => i.DataValue != null && i.DataValue.ToString().StartsWith(text, StringComparison.OrdinalIgnoreCase)))
                return false;
            double number;
            if ((MinValue.HasValue || MaxValue.HasValue)
                && double.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out number))
            {
                if (MaxValue.HasValue && number > MaxValue.Value) return false;
                // A number below the minimum may still be the start of a valid one ("1" on the
                // way to "15"), so only a number as long as the maximum's is held to it.
                if (MinValue.HasValue && number < MinValue.Value
                    && (!MaxValue.HasValue || text.Length >= MaxValue.Value.ToString(CultureInfo.InvariantCulture).Length))
                    return false;
            }
            return true;
        }

        private void UpdateItemToolTip()
        {
            if (_items == null || _items.Count == 0)
                return;
            if (MethodDisplay == 0)
            {
                string value = Value == null ? Text : Value.ToString();
                TextBoxItem item = _items.FirstOrDefault(i => i.DataValue != null && string.Equals(i.DataValue.ToString(), value, StringComparison.OrdinalIgnoreCase));
                ToolTip = item == null ? null : item.DisplayText;
            }
            else
                ToolTip = string.Join(Environment.NewLine, _items.Select(i => i.DataValue + " - " + i.DisplayText).ToArray());
        }
    }

    /// <summary>One value a MaskedTextBox accepts, with the text that describes it.</summary>
    public class TextBoxItem
    {
        public object DataValue { get; set; }
        public string DisplayText { get; set; }
    }

    [TypeConverter(typeof(TextBoxItemCollectionConverter))]
    public class TextBoxItemCollection : ObservableCollection<TextBoxItem>
    {
    }

    /// <summary>Reads "value;text;value;text" (a trailing ";" is allowed) into items.</summary>
    public class TextBoxItemCollectionConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string s = value as string;
            if (s == null)
                return base.ConvertFrom(context, culture, value);
            TextBoxItemCollection items = new TextBoxItemCollection();
            string[] parts = s.Split(';');
            for (int i = 0; i + 1 < parts.Length; i += 2)
                items.Add(new TextBoxItem { DataValue = parts[i], DisplayText = parts[i + 1] });
            return items;
        }
    }
}
