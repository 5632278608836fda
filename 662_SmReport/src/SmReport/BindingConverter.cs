/*
 * Four WPF value converters turn bound source values into what a control needs. BindingConverter
 * uses its parameter to pick a mode: it maps a code to a small integer index, or it inverts a
 * bool. BindingCheckBox turns the text "1" into a checked state and back into 1 or 0. The other
 * two react only to one trimmed string each. Only BindingCheckBox implements ConvertBack; the rest
 * throw NotSupportedException, so they fit one-way bindings only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace SmReport
{
    class BindingConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // A DBNull source gives 0 before the parameter is read, whatever mode is asked for.
            if (value == DBNull.Value) return 0;
            // The parameter picks one of four modes, "MAU", "STATUS", "LAN" or "IsEnabled",
            // compared case-sensitively.
            string type = parameter.ToString();
            if (type.Equals("MAU"))
            {
                switch (value.ToString())
                {
                    case "VND":
                        return 0;
                    case "Ngoại tệ":
                        return 1;
                }
            }
            else if (type.Equals("STATUS"))
            {
                int val = 0;
                // The value is parsed from its text, so an int 2 and the string "2" both give 1;
                // anything other than 1 or 2, or text that does not parse, falls through to null.
                if (int.TryParse(value.ToString(), out val))
                {
                    switch (val)
                    {
                        case 1:
                            return 0;
                        case 2:
                            return 1;
                    }
                }
            }
            else if (type.Equals("LAN"))
            {
                // This cast needs a string source; any other type throws here instead of reaching
                // the null return.
                switch ((string)value)
                {
                    case "Việt":
                        return 0;
                    case "Anh":
                        return 1;
                    case " Việt - Anh":
                        return 2;
                }
            }
            else if (type.Equals("IsEnabled"))
            {
                // Inverts a bool source, so true gives false and false gives true.
                return !(bool)value;
            }

            // An unknown mode or an unmatched value returns null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    class BindingCheckBox : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The text is trimmed, so " 1 " counts as checked; "0", blank or any other text gives
            // false.
            if (!string.IsNullOrEmpty(value.ToString().Trim()))
            {
                if (value.ToString().Trim().Equals("1"))
                    return true;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or false check state writes back 0, and true writes back 1.
            return ((bool?)value == true ? 1 : 0);
        }
    }

    class BindingAllowWrongAutocomplete : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // DependencyProperty.UnsetValue skips the check and yields true.
            if (value != DependencyProperty.UnsetValue)
            {
                // Only the trimmed text "=" returns false; every other value returns true.
                if (value.ToString().Trim() == "=")
                    return false;
            }
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    class BindingFilterPhepToan : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            if (value != DependencyProperty.UnsetValue)
            {
                // Only the trimmed code ma_vv_me yields the filter text pt = '='; every other
                // value yields an empty string.
                if (value.ToString().Trim() == "ma_vv_me")
                    return "pt = '='";
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
