// Stand-in for the Infragistics WPF 10.2 editors assembly, written for this project because the library is not available here.
// Text based editors. Masks are stored but not enforced: the stand-in has no mask engine, so Mask and PromptChar only
// keep their values; text is parsed into ValueType with the editor's FormatProvider.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Infragistics.Windows.Controls.Events;

namespace Infragistics.Windows.Editors
{
    public enum MaskEditMode { Insert, Overwrite, OverwriteInsert }
    public enum DropDownButtonDisplayMode { Always, OnlyInEditMode, Never }

    public class TextEditorBase : ValueEditor
    {
        private int selectionStart, selectionLength;

        public static readonly DependencyProperty MaskProperty = DependencyProperty.Register("Mask", typeof(string), typeof(TextEditorBase),
            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(TextEditorBase),
            new FrameworkPropertyMetadata(0, OnMaxLengthChanged));

        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextEditorBase),
            new FrameworkPropertyMetadata(TextAlignment.Left));

        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextEditorBase),
            new FrameworkPropertyMetadata(TextWrapping.NoWrap));

        public static readonly DependencyProperty ValueToTextConverterProperty = DependencyProperty.Register("ValueToTextConverter", typeof(IValueConverter), typeof(TextEditorBase),
            new FrameworkPropertyMetadata(null, OnConverterChanged));

        public static readonly DependencyProperty ValueToDisplayTextConverterProperty = DependencyProperty.Register("ValueToDisplayTextConverter", typeof(IValueConverter), typeof(TextEditorBase),
            new FrameworkPropertyMetadata(null, OnConverterChanged));

        private static readonly DependencyPropertyKey DisplayTextPropertyKey = DependencyProperty.RegisterReadOnly("DisplayText", typeof(string), typeof(TextEditorBase),
            new FrameworkPropertyMetadata(string.Empty));
        public static readonly DependencyProperty DisplayTextProperty = DisplayTextPropertyKey.DependencyProperty;

        static TextEditorBase()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextEditorBase), new FrameworkPropertyMetadata(typeof(TextEditorBase)));
            TextProperty.OverrideMetadata(typeof(TextEditorBase), new FrameworkPropertyMetadata(string.Empty, null, CoerceText));
        }

        public string Mask
        {
            get { return (string)GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }

        // Longest text accepted; 0 means no limit.
        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        // Converts Value to edit text (Convert) and edit text back to Value (ConvertBack).
        public IValueConverter ValueToTextConverter
        {
            get { return (IValueConverter)GetValue(ValueToTextConverterProperty); }
            set { SetValue(ValueToTextConverterProperty, value); }
        }

        // Converts Value to the text shown while not editing.
        public IValueConverter ValueToDisplayTextConverter
        {
            get { return (IValueConverter)GetValue(ValueToDisplayTextConverterProperty); }
            set { SetValue(ValueToDisplayTextConverterProperty, value); }
        }

        // Text shown while not editing: ValueToDisplayTextConverter, else Value formatted with Format, else Text.
        public string DisplayText { get { return (string)GetValue(DisplayTextProperty); } }

        public int TextLength { get { return Text == null ? 0 : Text.Length; } }

        public int SelectionStart
        {
            get { TextBox tb = FocusSite as TextBox; return tb != null ? tb.SelectionStart : Math.Min(selectionStart, TextLength); }
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException("value");
                TextBox tb = FocusSite as TextBox;
                if (tb != null) tb.SelectionStart = value;
                else selectionStart = Math.Min(value, TextLength);
            }
        }

        public int SelectionLength
        {
            get { TextBox tb = FocusSite as TextBox; return tb != null ? tb.SelectionLength : Math.Min(selectionLength, TextLength - SelectionStart); }
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException("value");
                TextBox tb = FocusSite as TextBox;
                if (tb != null) tb.SelectionLength = value;
                else selectionLength = Math.Min(value, TextLength - SelectionStart);
            }
        }

        public void SelectAll()
        {
            TextBox tb = FocusSite as TextBox;
            if (tb != null) { tb.SelectAll(); return; }
            selectionStart = 0;
            selectionLength = TextLength;
        }

        internal override string ConvertValueToText(object value)
        {
            IValueConverter c = ValueToTextConverter;
            if (c != null)
            {
                object text = c.Convert(value, typeof(string), this, Culture);
                return text == null || text == DependencyProperty.UnsetValue ? string.Empty : text.ToString();
            }
            return base.ConvertValueToText(value);
        }

        internal override bool TryConvertTextToValue(string text, out object value)
        {
            IValueConverter c = ValueToTextConverter;
            if (c != null)
            {
                value = c.ConvertBack(text, ValueType ?? typeof(object), this, Culture);
                if (value == DependencyProperty.UnsetValue || value == Binding.DoNothing) { value = null; return false; }
                return true;
            }
            return base.TryConvertTextToValue(text, out value);
        }

        internal override void UpdateDisplayText()
        {
            SetValue(DisplayTextPropertyKey, ComputeDisplayText(Value));
        }

        internal virtual string ComputeDisplayText(object value)
        {
            IValueConverter c = ValueToDisplayTextConverter;
            if (c != null)
            {
                object text = c.Convert(value, typeof(string), this, Culture);
                return text == null || text == DependencyProperty.UnsetValue ? string.Empty : text.ToString();
            }
            if (value == null || value is DBNull) return string.Empty;
            IFormattable f = value as IFormattable;
            if (f != null && !string.IsNullOrEmpty(Format))
            {
                try { return f.ToString(Format, Provider); }
                catch (FormatException) { }
            }
            return ConvertValueToText(value);
        }

        private static object CoerceText(DependencyObject d, object baseValue)
        {
            string text = (string)baseValue;
            int max = ((TextEditorBase)d).MaxLength;
            return text != null && max > 0 && text.Length > max ? text.Substring(0, max) : baseValue;
        }

        private static void OnMaxLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(TextProperty);
        }

        private static void OnConverterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextEditorBase)d).SyncTextFromValue();
        }
    }

    public class XamTextEditor : TextEditorBase
    {
    }

    public static class MaskedEditorCommands
    {
        public static readonly RoutedCommand SpinUp = new RoutedCommand("SpinUp", typeof(MaskedEditorCommands));
        public static readonly RoutedCommand SpinDown = new RoutedCommand("SpinDown", typeof(MaskedEditorCommands));
    }

    // Masked editor. SpinUp/SpinDown (also the Up/Down keys) add or subtract SpinIncrement to a numeric or date
    // value; ExecutingCommand can cancel a command and ExecutedCommand reports it.
    public class XamMaskedEditor : TextEditorBase
    {
        public static readonly DependencyProperty PromptCharProperty = DependencyProperty.Register("PromptChar", typeof(char), typeof(XamMaskedEditor),
            new FrameworkPropertyMetadata('_'));

        public static readonly DependencyProperty EditModeProperty = DependencyProperty.Register("EditMode", typeof(MaskEditMode), typeof(XamMaskedEditor),
            new FrameworkPropertyMetadata(MaskEditMode.Insert));

        // A number, or for dates a TimeSpan or a number of days. Null or 0 disables spinning.
        public static readonly DependencyProperty SpinIncrementProperty = DependencyProperty.Register("SpinIncrement", typeof(object), typeof(XamMaskedEditor),
            new FrameworkPropertyMetadata(1));

        public static readonly RoutedEvent ExecutingCommandEvent = EventManager.RegisterRoutedEvent("ExecutingCommand", RoutingStrategy.Bubble,
            typeof(EventHandler<ExecutingCommandEventArgs>), typeof(XamMaskedEditor));

        public static readonly RoutedEvent ExecutedCommandEvent = EventManager.RegisterRoutedEvent("ExecutedCommand", RoutingStrategy.Bubble,
            typeof(EventHandler<ExecutedCommandEventArgs>), typeof(XamMaskedEditor));

        static XamMaskedEditor()
        {
            CommandManager.RegisterClassCommandBinding(typeof(XamMaskedEditor), new CommandBinding(MaskedEditorCommands.SpinUp, OnSpinExecuted, OnSpinCanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(XamMaskedEditor), new CommandBinding(MaskedEditorCommands.SpinDown, OnSpinExecuted, OnSpinCanExecute));
            CommandManager.RegisterClassInputBinding(typeof(XamMaskedEditor), new KeyBinding(MaskedEditorCommands.SpinUp, Key.Up, ModifierKeys.None));
            CommandManager.RegisterClassInputBinding(typeof(XamMaskedEditor), new KeyBinding(MaskedEditorCommands.SpinDown, Key.Down, ModifierKeys.None));
        }

        public char PromptChar
        {
            get { return (char)GetValue(PromptCharProperty); }
            set { SetValue(PromptCharProperty, value); }
        }

        public MaskEditMode EditMode
        {
            get { return (MaskEditMode)GetValue(EditModeProperty); }
            set { SetValue(EditModeProperty, value); }
        }

        public object SpinIncrement
        {
            get { return GetValue(SpinIncrementProperty); }
            set { SetValue(SpinIncrementProperty, value); }
        }

        public event EventHandler<ExecutingCommandEventArgs> ExecutingCommand
        {
            add { AddHandler(ExecutingCommandEvent, value); }
            remove { RemoveHandler(ExecutingCommandEvent, value); }
        }

        public event EventHandler<ExecutedCommandEventArgs> ExecutedCommand
        {
            add { AddHandler(ExecutedCommandEvent, value); }
            remove { RemoveHandler(ExecutedCommandEvent, value); }
        }

        private static void OnSpinCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !((XamMaskedEditor)sender).IsReadOnly;
        }

        private static void OnSpinExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            XamMaskedEditor ed = (XamMaskedEditor)sender;
            ExecutingCommandEventArgs executing = new ExecutingCommandEventArgs(e.Command);
            executing.RoutedEvent = ExecutingCommandEvent;
            ed.RaiseEvent(executing);
            if (executing.Cancel) return;
            ed.Spin(e.Command == MaskedEditorCommands.SpinUp);
            e.Handled = true;
            ExecutedCommandEventArgs executed = new ExecutedCommandEventArgs(e.Command);
            executed.RoutedEvent = ExecutedCommandEvent;
            ed.RaiseEvent(executed);
        }

        private void Spin(bool up)
        {
            object inc = SpinIncrement, value = Value;
            if (inc == null) return;
            int sign = up ? 1 : -1;
            if (value is DateTime)
            {
                DateTime t = (DateTime)value;
                if (inc is TimeSpan) SetCurrentValue(ValueProperty, sign > 0 ? t + (TimeSpan)inc : t - (TimeSpan)inc);
                else
                {
                    object days = CoreUtilities.ConvertDataValue(inc, typeof(double), CultureInfo.InvariantCulture, null);
                    if (days != null && (double)days != 0) SetCurrentValue(ValueProperty, t.AddDays(sign * (double)days));
                }
                return;
            }
            object step = CoreUtilities.ConvertDataValue(inc, typeof(decimal), CultureInfo.InvariantCulture, null);
            if (step == null || (decimal)step == 0) return;
            object current = value == null || value is DBNull ? 0m : CoreUtilities.ConvertDataValue(value, typeof(decimal), Culture, null);
            if (current == null) return;
            decimal result = (decimal)current + sign * (decimal)step;
            Type target = value != null && !(value is DBNull) ? value.GetType() : CoreUtilities.GetUnderlyingType(ValueType ?? typeof(decimal));
            object v = CoreUtilities.ConvertDataValue(result, target, CultureInfo.InvariantCulture, null);
            SetCurrentValue(ValueProperty, v ?? result);
        }
    }

    public class XamNumericEditor : XamMaskedEditor
    {
        static XamNumericEditor()
        {
            ValueTypeProperty.OverrideMetadata(typeof(XamNumericEditor), new FrameworkPropertyMetadata(typeof(double)));
        }
    }

    public class XamCurrencyEditor : XamMaskedEditor
    {
        static XamCurrencyEditor()
        {
            ValueTypeProperty.OverrideMetadata(typeof(XamCurrencyEditor), new FrameworkPropertyMetadata(typeof(decimal)));
        }
    }

    public class XamDateTimeEditor : XamMaskedEditor
    {
        public static readonly DependencyProperty DropDownButtonDisplayModeProperty = DependencyProperty.Register("DropDownButtonDisplayMode",
            typeof(DropDownButtonDisplayMode), typeof(XamDateTimeEditor), new FrameworkPropertyMetadata(DropDownButtonDisplayMode.Always));

        private static readonly DependencyPropertyKey DateValuePropertyKey = DependencyProperty.RegisterReadOnly("DateValue", typeof(DateTime?), typeof(XamDateTimeEditor),
            new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty DateValueProperty = DateValuePropertyKey.DependencyProperty;

        static XamDateTimeEditor()
        {
            ValueTypeProperty.OverrideMetadata(typeof(XamDateTimeEditor), new FrameworkPropertyMetadata(typeof(DateTime)));
            MaskProperty.OverrideMetadata(typeof(XamDateTimeEditor), new FrameworkPropertyMetadata("{date}"));
        }

        public DropDownButtonDisplayMode DropDownButtonDisplayMode
        {
            get { return (DropDownButtonDisplayMode)GetValue(DropDownButtonDisplayModeProperty); }
            set { SetValue(DropDownButtonDisplayModeProperty, value); }
        }

        // Value as a date, or null when Value is not a date.
        public DateTime? DateValue { get { return (DateTime?)GetValue(DateValueProperty); } }

        // Earliest and latest dates allowed: ValueConstraint's limits, or DateTime.MinValue/MaxValue.
        public DateTime ComputedMinDate { get { return Limit(ValueConstraint == null ? null : ValueConstraint.MinInclusive, DateTime.MinValue); } }
        public DateTime ComputedMaxDate { get { return Limit(ValueConstraint == null ? null : ValueConstraint.MaxInclusive, DateTime.MaxValue); } }

        private DateTime Limit(object limit, DateTime fallback)
        {
            object d = CoreUtilities.ConvertDataValue(limit, typeof(DateTime), Culture, null);
            return d == null ? fallback : (DateTime)d;
        }

        // With a date-only mask the edit text holds the short date.
        internal override string ConvertValueToText(object value)
        {
            if (value is DateTime && ValueToTextConverter == null)
            {
                string mask = Mask ?? string.Empty;
                bool dateOnly = mask.IndexOf("date", StringComparison.OrdinalIgnoreCase) >= 0 && mask.IndexOf("time", StringComparison.OrdinalIgnoreCase) < 0;
                return ((DateTime)value).ToString(dateOnly ? "d" : "G", Provider);
            }
            return base.ConvertValueToText(value);
        }

        internal override void OnValueSet(object oldValue, object newValue)
        {
            base.OnValueSet(oldValue, newValue);
            SetValue(DateValuePropertyKey, newValue is DateTime ? (DateTime?)(DateTime)newValue : null);
        }
    }

    // Check box editor: IsChecked and Value (a bool, or null) follow each other. A click or Space toggles it.
    public class XamCheckEditor : ValueEditor
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(XamCheckEditor),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsCheckedChanged));

        static XamCheckEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(XamCheckEditor), new FrameworkPropertyMetadata(typeof(XamCheckEditor)));
            ValueTypeProperty.OverrideMetadata(typeof(XamCheckEditor), new FrameworkPropertyMetadata(typeof(bool)));
        }

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!e.Handled && !IsReadOnly && IsEnabled) { Toggle(); e.Handled = true; }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!e.Handled && e.Key == Key.Space && !IsReadOnly && IsEnabled) { Toggle(); e.Handled = true; }
        }

        private void Toggle()
        {
            SetCurrentValue(IsCheckedProperty, IsChecked != true);
        }

        internal override void OnValueSet(object oldValue, object newValue)
        {
            base.OnValueSet(oldValue, newValue);
            bool? check = ToBool(newValue);
            if (IsChecked != check) SetCurrentValue(IsCheckedProperty, check);
        }

        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            XamCheckEditor ed = (XamCheckEditor)d;
            bool? check = (bool?)e.NewValue;
            object value = ed.Value;
            if (ToBool(value) == check) return;
            // A numeric value stays numeric (1/0) so that a bound number column gets a number back.
            object v = null;
            if (check.HasValue)
                v = value != null && Utilities.IsNumericType(value.GetType())
                    ? Convert.ChangeType(check.Value ? 1 : 0, value.GetType(), CultureInfo.InvariantCulture)
                    : (object)check.Value;
            ed.SetCurrentValue(ValueProperty, v);
        }

        // true/false, non-zero numbers, "true"/"false"/"1"/"0"; anything else is null.
        private static bool? ToBool(object value)
        {
            if (value == null || value is DBNull) return null;
            if (value is bool) return (bool)value;
            if (Utilities.IsNumericType(value.GetType())) return Convert.ToDecimal(value, CultureInfo.InvariantCulture) != 0;
            string s = value.ToString().Trim();
            bool b;
            if (bool.TryParse(s, out b)) return b;
            if (s == "1") return true;
            if (s == "0") return false;
            return null;
        }
    }
}
