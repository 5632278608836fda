/*
 * XamTextEditor with a string CharacterCasing property: when it reads UPPER, both the display and
 * the text converter are replaced by MyUppercaseConverter, which upper-cases strings in both
 * directions. Other values change nothing, and converters already installed are not removed.
 */
using System;
using System.Windows;

#region Infragistics Namespaces
using Infragistics.Windows.Editors;
#endregion
using System.Windows.Data;
using System.Globalization;


namespace DalnoLio
{
    public class ExTextEditor : XamTextEditor
    {
        public ExTextEditor()
        {

        }

        public string CharacterCasing
        {
            get { return (string)GetValue(CharacterCasingProperty); }
            // XAML and bindings call SetValue directly and reach EditCharacterCasing through the
            // change callback; calling this setter runs it a second time, which only reinstalls
            // the converters.
            set { SetValue(CharacterCasingProperty, value); EditCharacterCasing(); }
        }
        public static readonly DependencyProperty CharacterCasingProperty =
            DependencyProperty.Register("CharacterCasing", typeof(string), typeof(ExTextEditor), new UIPropertyMetadata("", CharacterCasingPropertyChanged));

        private static void CharacterCasingPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ExTextEditor txt = sender as ExTextEditor;
            txt.EditCharacterCasing();
        }

        private void EditCharacterCasing()
        {
            // Trimmed and upper-cased first, so " upper " or "Upper" both match.
            if (CharacterCasing.Trim().ToUpper().Equals("UPPER"))
            {
                this.ValueToDisplayTextConverter = new MyUppercaseConverter();
                this.ValueToTextConverter = new MyUppercaseConverter();
            }
        }



    }

    public class MyUppercaseConverter : System.Windows.Data.IValueConverter
    {
        object System.Windows.Data.IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any non-string value, including null, converts to an empty string; e.g. 5 gives "".
            string v = "";
            if (value is string)
            {
                v = ((string)value).ToUpper();
            }
            return v;
        }

        object System.Windows.Data.IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string v = "";
            if (value is string)
            {
                v = ((string)value).ToUpper();
            }
            return v;
        }
    }
}
