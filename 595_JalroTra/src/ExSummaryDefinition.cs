/*
 * Infragistics summary definition that fills the base StringFormat from two extra properties.
 * Format wraps a bare format specifier into a composite format string. StringFormat2 is copied
 * over unchanged when the language code allows it. Both write the same StringFormat, so whichever
 * changes last wins.
 */
using System;
using System.Threading;
using System.Windows;
using Infragistics.Windows.DataPresenter;

namespace JalroTra
{
    public class ExSummaryDefinition : SummaryDefinition
    {
        public ExSummaryDefinition()
        {
            // Values are formatted with the culture of the thread that constructs the definition.
            StringFormatProvider = Thread.CurrentThread.CurrentCulture;
        }

        #region StringFormat2

        public static readonly DependencyProperty StringFormat2Property =
            DependencyProperty.Register("StringFormat2", typeof(string), typeof(ExSummaryDefinition), new UIPropertyMetadata("", OnStringFormat2Changed));
        public string StringFormat2
        {
            get { return (string)GetValue(StringFormat2Property); }
            set { SetValue(StringFormat2Property, value); }
        }

        private static void OnStringFormat2Changed(object sender, DependencyPropertyChangedEventArgs args)
        {
            var field = sender as ExSummaryDefinition;
            // Copies only when M_LAN is non-empty and not "V", and StringFormat2 is non-empty. In
            // any other case StringFormat keeps its current value.
            if (!string.IsNullOrEmpty(StartupBase.M_LAN) && !string.IsNullOrEmpty(field.StringFormat2) && !StartupBase.M_LAN.Equals("V"))
                field.StringFormat = field.StringFormat2;
        }

        #endregion

        #region Format

        public static readonly DependencyProperty FormatProperty
            = DependencyProperty.Register("Format", typeof(string), typeof(ExSummaryDefinition), new PropertyMetadata("", OnFormatChanged));

        public String Format
        {
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        private static void OnFormatChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var field = (ExSummaryDefinition)sender;
            // Example: Format "N2" gives StringFormat "{0:N2}". The callback runs only on a
            // change, so the default "" never writes anything.
            field.StringFormat = "{0:" + args.NewValue + "}";
        }

        #endregion
    }
}
