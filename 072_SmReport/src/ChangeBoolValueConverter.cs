/*
 * Three WPF value converters turn bound strings into view values: a bool from an operator word, a
 * selected index from a data type name, and a string key from a data type name.
 * ChangeBoolValueConverter uses its converter parameter to choose the result for unlisted
 * operators, and its reverse direction only negates the bool. PhepToanConverter reads a static
 * language setting on every call.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace SmReport
{
    public class ChangeBoolValueConverter : IValueConverter
    {
         #region IValueConverter Members

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // With no parameter, a stays empty, so the default branch returns true.
                string a = "";
                if (parameter != null) a = parameter.ToString();
                // A null, DBNull or empty value returns false.
                if (value != null && value != System.DBNull.Value && !value.Equals(""))
                {
                    // A non-string value makes this cast throw, and the catch then shows the
                    // message and returns false.
                    string b = (string)value;
                    // Trimming and lowercasing let " Between " match "between".
                    b = b.Trim().ToLower();
                    switch (b)
                    {
                        case ("between"): return true;
                        case ("is emptied"): return false;
                        // Any other operator, such as "equals", gives true unless the parameter is
                        // "giatri2", which gives false.
                        default: return a != "giatri2";
                    }
                }
                else return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            
            try
            {
                // A non-bool value throws here, so the catch returns false.
                bool a = !(bool)value;
                return a;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        #endregion
    }

    public class SelectedIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // "text" maps to 6 and every other type to 1; there is no catch, so a null value
            // throws out of the binding.
            string result = value.ToString();
            if (result.Equals("text")) return 6;
            return 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    
    public class PhepToanConverter:IValueConverter
    {
      
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string a = "";
            // Any M_LAN other than "V" adds the suffix "e", so "numeric" with M_LAN "E" gives
            // "dmpt1e".
            if (JalroTra.StartupBase.M_LAN != "V") a = "e";
            try
            {
                string b = value.ToString().Trim();
                if (b.Equals("text")) return "dmpt0"+a;
                if (b.Equals("numeric")) return "dmpt1" + a;
                if (b.Equals("datetime")) return "dmpt2" + a;
                if (b.Equals("danhmuc")) return "dmpt3" + a;
                // Unknown types, and null values through the catch, fall back to "dmpt0" with the
                // same suffix.
                return "dmpt0" + a;
            }
            catch { return "dmpt0" + a; }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // The reverse direction returns "dmpt0" without the suffix, whatever the value.
                return "dmpt0";
            }
            catch { return "dmpt0"; }
        }
    }    
}
