/*
 * Two summary helpers for Infragistics grids. ExSummaryTextBoxCopy is a read-only text box that
 * selects all its text on focus and shows itself only for summaries of numeric or decimal fields.
 * ExSummaryDefinition builds its StringFormat from Format or, depending on StartupBase.M_LAN, from
 * StringFormat2, and formats with the culture current at construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

#region Infragistics Namespaces
using Infragistics.Windows.DataPresenter;
#endregion
namespace DalnoLio
{
    public class ExSummaryTextBoxCopy : TextBox
    {
        public ExSummaryTextBoxCopy()
        {
            // Read-only but still a tab stop, with transparent border and background, so it looks
            // like plain text yet can be focused and its value copied.
            this.IsReadOnly = true;
            this.IsTabStop = true;
            BorderBrush = Brushes.Transparent;
            Background = Brushes.Transparent;
        }
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);

            // Queued at ApplicationIdle so the selection is made after the focus change has been
            // fully processed.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                this.SelectAll();
            }), DispatcherPriority.ApplicationIdle);
        }

        public SummaryResult SummaryResult
        {
            get { return (SummaryResult)this.GetValue(SummaryResultProperty); }
            set { this.SetValue(SummaryResultProperty, value); }
        }

        public static readonly DependencyProperty SummaryResultProperty =
            DependencyProperty.Register("SummaryResult", typeof(SummaryResult), typeof(ExSummaryTextBoxCopy),
                                        new UIPropertyMetadata(null, SummaryResultPropertyChanged));

        private static void SummaryResultPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ExSummaryTextBoxCopy tb = sender as ExSummaryTextBoxCopy;
            // Collapsed first on every change, so a null summary or a field that matches no rule
            // below stays hidden.
            tb.Visibility = System.Windows.Visibility.Collapsed;

            if (args.NewValue != null)
            {
                Field fd = tb.SummaryResult.SourceField;

                // An EditorStyle takes precedence: when one is set, EditAsType is not checked even
                // if the style's target type is not listed.
                if (fd.Settings.EditorStyle != null)
                {
                    switch (fd.Settings.EditorStyle.TargetType.Name)
                    {
                        case "NumericTextBox":
                        case "ExRateTextBox":
                        case "XamNumericEditor":
                            tb.Visibility = System.Windows.Visibility.Visible;
                            break;
                    }
                }
                else if (fd.Settings.EditAsType != null)
                {
                    // Case-insensitive by lowering: EditAsType typeof(decimal) gives "Decimal",
                    // then "decimal", and the box becomes visible; typeof(int) leaves it
                    // collapsed.
                    if (fd.Settings.EditAsType.Name.ToLower() == "decimal")
                        tb.Visibility = System.Windows.Visibility.Visible;

                }
            }
        }
    }

    public class ExSummaryDefinition : SummaryDefinition
    {
        public ExSummaryDefinition()
        {
            // Culture is read once here; a later change to the thread culture does not reach this
            // definition.
            this.StringFormatProvider = System.Threading.Thread.CurrentThread.CurrentCulture;
        }

        public static readonly DependencyProperty StringFormat2Property =
                  DependencyProperty.Register("StringFormat2", typeof(string), typeof(ExSummaryDefinition), new UIPropertyMetadata("", OnStringFormat2Changed));
        public string StringFormat2
        {
            get
            {
                return (string)this.GetValue(StringFormat2Property);
            }
            set
            {
                this.SetValue(StringFormat2Property, value);
            }
        }
        static void OnStringFormat2Changed(object sender, DependencyPropertyChangedEventArgs args)
        {
            ExSummaryDefinition sf = sender as ExSummaryDefinition;
            // StringFormat2 is copied only when M_LAN is non-empty, StringFormat2 is non-empty and
            // M_LAN is not "V"; otherwise StringFormat is left as is.
            if (!string.IsNullOrEmpty(StartupBase.M_LAN))
            {
                if (!string.IsNullOrEmpty(sf.StringFormat2))
                {
                    if (!StartupBase.M_LAN.Equals("V"))
                        sf.StringFormat = sf.StringFormat2;
                }
            }
        }

        public static readonly DependencyProperty FormatProperty =
                  DependencyProperty.Register("Format", typeof(string), typeof(ExSummaryDefinition), new PropertyMetadata("", OnFormatChanged));
        public string Format
        {
            get
            {
                return (string)this.GetValue(FormatProperty);
            }
            set
            {
                this.SetValue(FormatProperty, value);
            }
        }
        static void OnFormatChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            ExSummaryDefinition sf = (ExSummaryDefinition)sender;
            // Wraps the value as a composite format, e.g. "N2" becomes "{0:N2}"; since
            // StringFormat2 also writes StringFormat, whichever changes last wins.
            sf.StringFormat = "{0:" + args.NewValue?.ToString() + "}";
        }
    }
}
