using System;
using System.Collections.ObjectModel;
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
        /// The values the box accepts, each with its text (TextBoxItem children in XAML).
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
            string value = Value == null ? Text : Value.ToString();
            TextBoxItem item = _items.FirstOrDefault(i => i.DataValue != null && string.Equals(i.DataValue.ToString(), value, StringComparison.OrdinalIgnoreCase));
            ToolTip = item == null ? null : item.DisplayText;
        }
    }

    /// <summary>One value a MaskedTextBox accepts, with the text that describes it.</summary>
    public class TextBoxItem
    {
        public object DataValue { get; set; }
        public string DisplayText { get; set; }
    }

    public class TextBoxItemCollection : ObservableCollection<TextBoxItem>
    {
    }
}
