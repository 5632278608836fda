/*
 * Two WPF value converters turn stored string values into binding results.
 * ChangeBoolValueConverter maps an operator string to a bool, using the converter parameter to
 * treat a second value slot differently, and inverts a bool on the way back. PhepToanConverter
 * maps a data type name to one of four keys, choosing a suffixed form from the language setting.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using SysLib;
using JalroTra;


namespace ElreMex
{
    public class ChangeBoolValueConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string isMax = "";
                if (parameter != null)
                    isMax = parameter.ToString();

                // A null, DBNull or empty value returns false; the cast below throws for
                // non-strings and is caught, returning false.
                if (value != null && value != DBNull.Value && !value.Equals(""))
                {
                    string phepToan = (string)value;
                    phepToan = phepToan.Trim().ToLower();
                    // Matching ignores case and surrounding spaces, so " Between " returns true.
                    switch (phepToan)
                    {
                        case "between":
                            return true;
                        case "is emptied":
                            return false;
                        default:
                            // Any other operator returns true unless the parameter is "giatri2",
                            // so "=" with parameter "giatri2" gives false.
                            if (isMax != "giatri2") return true;
                            else return false;
                    }
                }


                return false;
            }
            catch (Exception e)
            {
                // The error is shown to the user, and the binding still gets false instead of an
                // exception.
                MessageBox.Show(e.Message);
                return false;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A non-bool value makes the cast throw, which is caught and yields false.
                bool result = !((bool)value);
                return result;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return false;
            }
        }
        #endregion
    }

    public class PhepToanConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            string e = "";
            // The suffix is set outside the try, so every return uses it, including the catch;
            // when M_LAN is not "V", "numeric" maps to "dmpt1e".
            if (StartupBase.M_LAN != "V") e = "e";
            try
            {


                // A null value throws here and falls to the catch, which returns the default key.
                string datatype = value.ToString().Trim();
                if (datatype.Equals("text"))
                    return "dmpt0" + e;
                else if (datatype.Equals("numeric"))
                    return "dmpt1" + e;
                else if (datatype.Equals("datetime"))
                    return "dmpt2" + e;
                else if (datatype.Equals("danhmuc"))
                    return "dmpt3" + e;

                return "dmpt0" + e;

            }
            catch
            {
                return "dmpt0" + e;
            }
        }
        public object ConvertBack(object value, Type targetType,
           object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // The reverse direction ignores its input and always returns the unsuffixed
                // default key.
                return "dmpt0";
            }
            catch
            {
                return "dmpt0";
            }
        }

    }
}
