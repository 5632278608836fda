/*
 * Converts numbers to display text for WPF bindings and parses edited text back into a double.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace JalroTra
{
    class ValueToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            String returnValue ="";
            double dval= 0;
            bool success =false;
            if (value != null)
                success=double.TryParse(value.ToString(), out dval);
            
            // The value is parsed with the current culture, not the culture argument. Under en-US,
            // 1234.5 becomes "1,234.5000000000000", while null or non-numeric input gives an empty
            // string.
            if(success)
            returnValue = dval.ToString("0,0.0000000000000");

            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value != null ? value.ToString() : string.Empty;

            // Throws FormatException on empty or non-numeric text. Group separators are accepted,
            // so the formatted output parses back.
            return double.Parse(text);
        }
    }
}
