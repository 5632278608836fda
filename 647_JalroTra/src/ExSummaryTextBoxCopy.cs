/*
 * A borderless, transparent, read-only text box for showing an Infragistics summary result in a
 * form that can be copied. It is visible only when the summary's source field is edited as a
 * number. Each time it gains keyboard focus or its selection changes, it selects all of its text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;

namespace JalroTra
{
    public class ExSummaryTextBoxCopy : TextBox
    {
        public ExSummaryTextBoxCopy()
        {
            this.IsReadOnly = true;
            this.BorderBrush = (Brush)Brushes.Transparent;
            this.Background = (Brush)Brushes.Transparent;
        }

        public SummaryResult SummaryResult
        {
            get { return (SummaryResult)this.GetValue(ExSummaryTextBoxCopy.SummaryResultProperty); }
            set { this.SetValue(ExSummaryTextBoxCopy.SummaryResultProperty, (object)value); }
        }

        /// <summary>
        /// Defaults to null; every change runs SummaryResultPropertyChanged, which decides the
        /// box's visibility.
        /// </summary>
        public static readonly DependencyProperty SummaryResultProperty = DependencyProperty.Register("SummaryResult",
                                                                                                      typeof(SummaryResult), typeof(ExSummaryTextBoxCopy),
                                                                                                      new UIPropertyMetadata(null,
                                                                                                                             new PropertyChangedCallback(
                                                                                                                                 ExSummaryTextBoxCopy.
                                                                                                                                     SummaryResultPropertyChanged)));

        /// <summary>
        /// The box starts hidden and is shown only for numeric fields. A field with an editor style
        /// is shown when the style's target type is named NumericTextBox, ExRateTextBox or
        /// XamNumericEditor. A field without an editor style is shown when EditAsType is named
        /// "decimal", compared case-insensitively: System.Decimal gives "decimal" and is shown,
        /// while Int32 stays hidden. A field with any other editor style stays hidden, whatever its
        /// EditAsType.
        /// </summary>
        private static void SummaryResultPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var obj = sender as ExSummaryTextBoxCopy;
            obj.Visibility = Visibility.Hidden;
            if (args.NewValue != null)
            {
                var field = obj.SummaryResult.SourceField;

                if (field.Settings.EditorStyle != null)
                {
                    switch (field.Settings.EditorStyle.TargetType.Name)
                    {
                        case "NumericTextBox":
                        case "ExRateTextBox":
                        case "XamNumericEditor":
                            obj.Visibility = Visibility.Visible;
                            break;
                    }
                }
                else if (field.Settings.EditAsType != null && field.Settings.EditAsType.Name.ToLower() == "decimal")
                {
                    obj.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// SelectAll is queued at ApplicationIdle, so it runs after the pending input has been
        /// handled and is not undone by it. The IsFocused check skips it if focus has moved away in
        /// the meantime.
        /// </summary>
        protected override void OnSelectionChanged(RoutedEventArgs e)
        {
            base.OnSelectionChanged(e);
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                if (this.IsFocused)
                {
                    this.SelectAll();
                }
            }));
        }

        /// <summary>
        /// Same deferred select-all as OnSelectionChanged, so clicking or tabbing into the box
        /// selects the whole value.
        /// </summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                if (this.IsFocused)
                {
                    this.SelectAll();
                }
            }));
        }

    }

}
