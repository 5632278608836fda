using System;
using System.Windows;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;

namespace DalnoLio
{
    /// <summary>Whether typing in a DateTextBox replaces the characters at the caret.</summary>
    public enum OverwriteMode
    {
        Never,
        Always
    }

    public partial class DateTextBox
    {
        public static readonly DependencyProperty NullableProperty = DependencyProperty.Register("Nullable", typeof(bool),
            typeof(DateTextBox), new UIPropertyMetadata(true));
        public static readonly DependencyProperty OverwriteModeProperty = DependencyProperty.Register("OverwriteMode", typeof(OverwriteMode),
            typeof(DateTextBox), new UIPropertyMetadata(OverwriteMode.Never, OnOverwriteModeChanged));

        /// <summary>
        /// False: a date cleared while editing is put back to the date the box held when it got focus.
        /// </summary>
        public bool Nullable
        {
            get { return (bool)GetValue(NullableProperty); }
            set { SetValue(NullableProperty, value); }
        }

        /// <summary>
        /// Always: typed digits overwrite the date's characters instead of being inserted.
        /// </summary>
        public OverwriteMode OverwriteMode
        {
            get { return (OverwriteMode)GetValue(OverwriteModeProperty); }
            set { SetValue(OverwriteModeProperty, value); }
        }

        private static void OnOverwriteModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DateTextBox)d).EditMode = (OverwriteMode)e.NewValue == OverwriteMode.Always ? MaskEditMode.Overwrite : MaskEditMode.Insert;
        }

        protected override void OnEditModeEnded(EditModeEndedEventArgs args)
        {
            if (!Nullable && (Value == null || Value == DBNull.Value) && oldvalue != DateTime.MinValue)
                Value = oldvalue;
            base.OnEditModeEnded(args);
        }
    }
}
