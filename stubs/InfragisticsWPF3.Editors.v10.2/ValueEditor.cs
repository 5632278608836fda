// Stand-in for the Infragistics WPF 10.2 editors assembly, written for this project because the library is not available here.
// ValueEditor: the base of all editors. It keeps Value and Text in step (Text is parsed into ValueType), validates
// against ValueConstraint, and has an edit mode that starts when the editor takes keyboard focus and ends when it
// loses it (or through StartEditMode/EndEditMode/IsInEditMode).
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.Editors.Events;

namespace Infragistics.Windows.Editors
{
    public enum InvalidValueBehavior { RetainValue, AllowLeavingField }

    public class ValueEditor : Control
    {
        private int syncDepth;
        private object originalValue;
        private bool forceEndEditMode;
        private bool endAccepted = true;

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(ValueEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValuePropertyChanged));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ValueEditor),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextPropertyChanged));

        public static readonly DependencyProperty ValueTypeProperty = DependencyProperty.Register("ValueType", typeof(Type), typeof(ValueEditor),
            new FrameworkPropertyMetadata(typeof(string), OnValueTypeChanged));

        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(string), typeof(ValueEditor),
            new FrameworkPropertyMetadata(null, OnDisplayAffectingChanged));

        public static readonly DependencyProperty FormatProviderProperty = DependencyProperty.Register("FormatProvider", typeof(IFormatProvider), typeof(ValueEditor),
            new FrameworkPropertyMetadata(null, OnDisplayAffectingChanged));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(ValueEditor),
            new FrameworkPropertyMetadata(KnownBoxes.FalseBox));

        public static readonly DependencyProperty ValueConstraintProperty = DependencyProperty.Register("ValueConstraint", typeof(ValueConstraint), typeof(ValueEditor),
            new FrameworkPropertyMetadata(null, OnValueConstraintChanged));

        public static readonly DependencyProperty InvalidValueBehaviorProperty = DependencyProperty.Register("InvalidValueBehavior", typeof(InvalidValueBehavior), typeof(ValueEditor),
            new FrameworkPropertyMetadata(InvalidValueBehavior.RetainValue));

        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(ValueEditor),
            new FrameworkPropertyMetadata(KnownBoxes.FalseBox, OnIsInEditModeChanged, CoerceIsInEditMode));

        private static readonly DependencyPropertyKey IsValueValidPropertyKey = DependencyProperty.RegisterReadOnly("IsValueValid", typeof(bool), typeof(ValueEditor),
            new FrameworkPropertyMetadata(KnownBoxes.TrueBox));
        public static readonly DependencyProperty IsValueValidProperty = IsValueValidPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey IsFocusWithinPropertyKey = DependencyProperty.RegisterReadOnly("IsFocusWithin", typeof(bool), typeof(ValueEditor),
            new FrameworkPropertyMetadata(KnownBoxes.FalseBox));
        public static readonly DependencyProperty IsFocusWithinProperty = IsFocusWithinPropertyKey.DependencyProperty;

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(ValueEditor));

        public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<string>), typeof(ValueEditor));

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Type ValueType
        {
            get { return (Type)GetValue(ValueTypeProperty); }
            set { SetValue(ValueTypeProperty, value); }
        }

        public string Format
        {
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        public IFormatProvider FormatProvider
        {
            get { return (IFormatProvider)GetValue(FormatProviderProperty); }
            set { SetValue(FormatProviderProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public ValueConstraint ValueConstraint
        {
            get { return (ValueConstraint)GetValue(ValueConstraintProperty); }
            set { SetValue(ValueConstraintProperty, value); }
        }

        public InvalidValueBehavior InvalidValueBehavior
        {
            get { return (InvalidValueBehavior)GetValue(InvalidValueBehaviorProperty); }
            set { SetValue(InvalidValueBehaviorProperty, value); }
        }

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }

        // False while Text cannot be converted to ValueType or the value breaks ValueConstraint.
        public bool IsValueValid { get { return (bool)GetValue(IsValueValidProperty); } }

        // True while the editor is the Editor of a ValuePresenter (a grid cell) or sits inside one.
        public bool IsEmbedded
        {
            get { return Host != null || TemplatedParent is ValuePresenter || Utilities.GetAncestorFromType(this, typeof(ValuePresenter), true) != null; }
        }

        internal ValuePresenter Host { get; set; }

        public bool IsFocusWithin { get { return (bool)GetValue(IsFocusWithinProperty); } }

        // The template element named PART_FocusSite, which receives keyboard input.
        public FrameworkElement FocusSite { get; private set; }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public event RoutedPropertyChangedEventHandler<string> TextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        // The editor accepts input of the type when text can be converted to it.
        public virtual bool CanEditType(Type type)
        {
            if (type == null) return false;
            type = CoreUtilities.GetUnderlyingType(type);
            return type == typeof(string) || type == typeof(object) || typeof(IConvertible).IsAssignableFrom(type)
                || TypeDescriptor.GetConverter(type).CanConvertFrom(typeof(string));
        }

        // Every value can be shown as text.
        public virtual bool CanRenderType(Type type) { return type != null; }

        // Returns whether the editor is in edit mode afterwards.
        public bool StartEditMode()
        {
            IsInEditMode = true;
            return IsInEditMode;
        }

        // acceptChanges false puts back the value from the start of edit mode. An invalid value keeps the editor in
        // edit mode unless force is true or OnEditModeValidationError lets the field be left.
        public void EndEditMode(bool acceptChanges, bool force)
        {
            if (!IsInEditMode) return;
            if (!acceptChanges) RevertValue();
            forceEndEditMode = force || !acceptChanges;
            endAccepted = acceptChanges;
            try { IsInEditMode = false; }
            finally { forceEndEditMode = false; endAccepted = true; }
        }

        protected virtual void OnEditModeStarted(EditModeStartedEventArgs args) { }
        protected virtual void OnEditModeEnded(EditModeEndedEventArgs args) { }
        protected virtual void OnEditModeValidationError(EditModeValidationErrorEventArgs args) { }
        protected virtual void OnFocusSiteChanged() { }

        protected virtual void OnValueChanged(object previousValue, object currentValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(previousValue, currentValue, ValueChangedEvent));
        }

        protected virtual void OnTextChanged(string previousValue, string currentValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<string>(previousValue, currentValue, TextChangedEvent));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            FrameworkElement site = GetTemplateChild("PART_FocusSite") as FrameworkElement;
            if (site != FocusSite)
            {
                FocusSite = site;
                OnFocusSiteChanged();
            }
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            bool within = (bool)e.NewValue;
            SetValue(IsFocusWithinPropertyKey, KnownBoxes.FromValue(within));
            if (within) { if (!IsReadOnly) IsInEditMode = true; }
            else EndEditMode(true, false);
        }

        // Focus may not leave while the value is invalid and the editor has to stay in edit mode.
        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnPreviewLostKeyboardFocus(e);
            bool leaving = true;
            for (DependencyObject p = e.NewFocus as DependencyObject; p != null && leaving;
                 p = p is Visual ? VisualTreeHelper.GetParent(p) : LogicalTreeHelper.GetParent(p))
                leaving = p != this;
            if (!e.Handled && leaving && IsInEditMode)
            {
                EndEditMode(true, false);
                if (IsInEditMode) e.Handled = true;
            }
        }

        internal CultureInfo Culture
        {
            get
            {
                CultureInfo ci = FormatProvider as CultureInfo;
                return ci ?? CultureInfo.CurrentCulture;
            }
        }

        internal IFormatProvider Provider { get { return FormatProvider ?? CultureInfo.CurrentCulture; } }

        // Text shown for a value while editing.
        internal virtual string ConvertValueToText(object value)
        {
            if (value == null || value is DBNull) return string.Empty;
            return Convert.ToString(value, Provider);
        }

        // Parses edit text into ValueType. Empty text gives null.
        internal virtual bool TryConvertTextToValue(string text, out object value)
        {
            value = null;
            if (string.IsNullOrEmpty(text)) return true;
            Type t = ValueType;
            if (t == null || t == typeof(object) || t == typeof(string)) { value = text; return true; }
            value = CoreUtilities.ConvertDataValue(text, t, Culture, null);
            return value != null;
        }

        internal virtual void OnValueSet(object oldValue, object newValue) { }
        internal virtual void UpdateDisplayText() { }

        internal bool IsValid(object value)
        {
            ValueConstraint c = ValueConstraint;
            return c == null || c.IsValid(value, ConvertValueToText(value));
        }

        // Sets Text from Value without parsing it back.
        internal void SyncTextFromValue()
        {
            syncDepth++;
            try { SetCurrentValue(TextProperty, ConvertValueToText(Value)); }
            finally { syncDepth--; }
            SetValue(IsValueValidPropertyKey, KnownBoxes.FromValue(IsValid(Value)));
            UpdateDisplayText();
        }

        private void RevertValue()
        {
            SetCurrentValue(ValueProperty, originalValue);
            SyncTextFromValue();
        }

        private bool CanLeaveEditMode()
        {
            if (IsValueValid) return true;
            EditModeValidationErrorEventArgs args = new EditModeValidationErrorEventArgs(InvalidValueBehavior);
            OnEditModeValidationError(args);
            return IsValueValid || args.InvalidValueBehavior == InvalidValueBehavior.AllowLeavingField;
        }

        private static object CoerceIsInEditMode(DependencyObject d, object baseValue)
        {
            ValueEditor ed = (ValueEditor)d;
            if ((bool)baseValue || !ed.IsInEditMode || ed.forceEndEditMode) return baseValue;
            return ed.CanLeaveEditMode() ? baseValue : KnownBoxes.TrueBox;
        }

        private static void OnIsInEditModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ValueEditor ed = (ValueEditor)d;
            if ((bool)e.NewValue)
            {
                ed.originalValue = ed.Value;
                ed.OnEditModeStarted(new EditModeStartedEventArgs());
            }
            else
            {
                // Text that never became a valid value is dropped.
                if (!ed.IsValueValid) ed.SyncTextFromValue();
                ed.OnEditModeEnded(new EditModeEndedEventArgs(ed.endAccepted));
            }
        }

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ValueEditor ed = (ValueEditor)d;
            // A string set directly (e.g. Value="1" in XAML) is converted to a narrower ValueType.
            string s = e.NewValue as string;
            if (s != null && ed.syncDepth == 0 && BindingOperations.GetBindingExpressionBase(ed, ValueProperty) == null)
            {
                object converted;
                Type t = ed.ValueType;
                if (t != null && t != typeof(object) && t != typeof(string) && ed.TryConvertTextToValue(s, out converted) && converted != null)
                {
                    ed.SetCurrentValue(ValueProperty, converted);
                    return;
                }
            }
            if (ed.syncDepth == 0) ed.SyncTextFromValue();
            ed.OnValueSet(e.OldValue, e.NewValue);
            ed.UpdateDisplayText();
            ed.OnValueChanged(e.OldValue, e.NewValue);
        }

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ValueEditor ed = (ValueEditor)d;
            string text = (string)e.NewValue;
            if (ed.syncDepth == 0)
            {
                object value;
                bool ok = ed.TryConvertTextToValue(text, out value) && ed.IsValid(value);
                ed.SetValue(IsValueValidPropertyKey, KnownBoxes.FromValue(ok));
                if (ok)
                {
                    ed.syncDepth++;
                    try { ed.SetCurrentValue(ValueProperty, value); }
                    finally { ed.syncDepth--; }
                }
            }
            ed.OnTextChanged((string)e.OldValue, text);
        }

        private static void OnValueTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ValueEditor ed = (ValueEditor)d;
            string s = ed.Value as string;
            if (s != null && BindingOperations.GetBindingExpressionBase(ed, ValueProperty) == null)
            {
                object converted;
                if (ed.TryConvertTextToValue(s, out converted) && converted != null) ed.SetCurrentValue(ValueProperty, converted);
            }
        }

        private static void OnValueConstraintChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ValueEditor ed = (ValueEditor)d;
            ed.SetValue(IsValueValidPropertyKey, KnownBoxes.FromValue(ed.IsValid(ed.Value)));
        }

        private static void OnDisplayAffectingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ValueEditor)d).UpdateDisplayText();
        }
    }

    // Limits for the values an editor accepts.
    public class ValueConstraint : DependencyObject
    {
        public static readonly DependencyProperty MinInclusiveProperty = DependencyProperty.Register("MinInclusive", typeof(object), typeof(ValueConstraint));
        public static readonly DependencyProperty MaxInclusiveProperty = DependencyProperty.Register("MaxInclusive", typeof(object), typeof(ValueConstraint));
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(ValueConstraint), new PropertyMetadata(0));

        public object MinInclusive
        {
            get { return GetValue(MinInclusiveProperty); }
            set { SetValue(MinInclusiveProperty, value); }
        }

        public object MaxInclusive
        {
            get { return GetValue(MaxInclusiveProperty); }
            set { SetValue(MaxInclusiveProperty, value); }
        }

        // 0 means no limit.
        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        internal bool IsValid(object value, string text)
        {
            if (value == null || value is DBNull) return true;
            if (MaxLength > 0 && text != null && text.Length > MaxLength) return false;
            if (MinInclusive != null && Compare(value, MinInclusive) < 0) return false;
            if (MaxInclusive != null && Compare(value, MaxInclusive) > 0) return false;
            return true;
        }

        // Compares value with a limit converted to the value's type; a limit that cannot be converted is ignored.
        private static int Compare(object value, object limit)
        {
            IComparable c = value as IComparable;
            if (c == null) return 0;
            object l = value.GetType().IsInstanceOfType(limit) ? limit : CoreUtilities.ConvertDataValue(limit, value.GetType(), CultureInfo.CurrentCulture, null);
            if (l == null) return 0;
            try { return c.CompareTo(l); }
            catch (ArgumentException) { return 0; }
        }
    }

    // Hosts an editor; CellValuePresenter derives from it.
    public class ValuePresenter : Control
    {
        private ValueEditor editor;

        public ValuePresenter() { }

        public ValueEditor Editor
        {
            get { return editor; }
            protected set
            {
                if (editor != null && editor.Host == this) editor.Host = null;
                editor = value;
                if (editor != null) editor.Host = this;
            }
        }
    }
}
