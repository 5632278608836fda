/*
 * Supplies two WPF binding converters, one turning a decimal flag column into a check state and
 * one inverting a bool, and adds a validation delegate field to the form's partial class.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.Windows;

using SmDefine;
using LorlaNor;
using SysLib;

namespace TT133gltctmTSCDTTT
{
    public partial class Qd15gltctm04F
    {
        internal Qd15gltctm04F.ValidateCode CodeIsExisted;
    }

    [System.Windows.Data.ValueConversion(typeof(decimal), typeof(bool))]
    class KhongAmConvertor : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A DBNull column value shows as unchecked, and only exactly 1 counts as true, so 0, 2
            // or -1 all give false.
            if (value is DBNull) return false;
            decimal d = (decimal)value;
            return (d == 1);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Writes back an int 1 or 0, not a decimal.
            return ((bool)value == true ? 1 : 0);
        }
    }

    [System.Windows.Data.ValueConversion(typeof(bool), typeof(bool))]
    class BoolReverseonvertor : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value is DBNull) return false;
            bool d = (bool)value;
            return (!d);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or DBNull reads as false but writes back as true.
            if (value == null || value is DBNull) return true;
            bool d = (bool)value;
            return (!d);
        }
    }
}
