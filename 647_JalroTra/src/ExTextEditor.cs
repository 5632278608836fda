/*
 * Extends the Infragistics text editor with a CharacterCasing string property. When that property
 * reads UPPER, both the display and the edit text converters are replaced with
 * MyUppercaseConverter, so shown and typed text appear in capitals.
 */
using System;
using System.Text;
using Infragistics.Windows.Editors;
using System.Windows;
using System.Windows.Data;

namespace JalroTra
{
    public class ExTextEditor : XamTextEditor
    {
        public static readonly DependencyProperty CharacterCasingProperty =
            DependencyProperty.Register("CharacterCasing", typeof(string),
            typeof(ExTextEditor), new UIPropertyMetadata("", CharacterCasingPropertyChanged));
        public ExTextEditor()
        {
        }
        public string CharacterCasing
        {
            get { return (string)GetValue(CharacterCasingProperty); }
            set
            {
                SetValue(CharacterCasingProperty, value);
                // The changed-callback already calls EditCharacterCasing on a real change; this
                // call also covers assigning the same value again.
                this.EditCharacterCasing();
            }
        }
        static void CharacterCasingPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as ExTextEditor).EditCharacterCasing();
        }
        private void EditCharacterCasing()
        {
            // Matching ignores case and surrounding spaces, so " upper " counts; any other value
            // leaves the current converters untouched.
            if (this.CharacterCasing.Trim().ToUpper().Equals("UPPER"))
            {
                this.ValueToDisplayTextConverter = new MyUppercaseConverter();
                this.ValueToTextConverter = new MyUppercaseConverter();
            }
        }
    }
    public class MyUppercaseConverter : IValueConverter
    {
        /// <summary>
        /// Non-string values, null included, come out as an empty string; both directions
        /// upper-case, so the value written back is in capitals too.
        /// </summary>
        object IValueConverter.Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            string str = "";

            if (value is string)
                str = ((string)value).ToUpper();

            return str;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter,
             System.Globalization.CultureInfo culture)
        {
            string str = "";
            if (value is string)
                str = ((string)value).ToUpper();

            return str;
        }
    }
}
