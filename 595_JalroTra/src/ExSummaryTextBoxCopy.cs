/*
 * A read-only, borderless, transparent text box that displays a grid summary result and selects
 * all its text whenever it gains focus or its selection changes, so the value can be copied in one
 * step. Whether it shows depends on the summary's source field. Each new value first collapses it.
 * It becomes visible only when the field's editor style targets one of three listed types or, when
 * no editor style is set, when the edit type is decimal.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using System.Windows.Threading;

namespace JalroTra
{
    public class ExSummaryTextBoxCopy : TextBox
    {
        public ExSummaryTextBoxCopy() : base()
        {
            this.IsReadOnly = true;
            this.BorderBrush = Brushes.Transparent;
            this.Background = Brushes.Transparent;
        }

        protected override void OnSelectionChanged(RoutedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Queued at ApplicationIdle so SelectAll runs after the current input has been
            // processed and is not undone by it. The focus check skips the call if focus moved
            // away in the meantime.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() =>
            {
                if (this.IsFocused)
                    this.SelectAll();
            }));
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() =>
            {
                if (this.IsFocused)
                    this.SelectAll();
            }));
        }

        public static readonly DependencyProperty SummaryResultProperty =
            DependencyProperty.Register("SummaryResult", typeof(SummaryResult), typeof(ExSummaryTextBoxCopy),
            new UIPropertyMetadata(null, new PropertyChangedCallback(SummaryResultPropertyChanged)));

        public SummaryResult SummaryResult
        {
            get { return (SummaryResult)GetValue(SummaryResultProperty); }
            set { SetValue(SummaryResultProperty, value); }
        }

        private static void SummaryResultPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var @this = sender as ExSummaryTextBoxCopy;
            // Collapsing first means a null value, or a field that matches none of the cases
            // below, leaves the box hidden.
            @this.Visibility = System.Windows.Visibility.Collapsed;
            if (args.NewValue != null)
            {
                var f = @this.SummaryResult.SourceField;
                // The switch is the body of this if, so the decimal check in the else runs only
                // when the field has no editor style. With a style of any other type, the box
                // stays collapsed.
                if (f.Settings.EditorStyle!=null)
                switch (f.Settings.EditorStyle.TargetType.Name)
                {
                    case "NumericTextBox":
                    case "ExRateTextBox":
                    case "XamNumericEditor":
                        @this.Visibility = System.Windows.Visibility.Visible;
                        break;
                    default:
                        break;
                }
                else
                if (f.Settings.EditAsType != null)
                {
                    // The type name is compared after lowercasing, so "Decimal" matches.
                    if (f.Settings.EditAsType.Name.ToLower() == "decimal")
                        @this.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }
    }
}
