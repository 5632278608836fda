/*
 * Builds a comma-separated list that starts with "0" and keeps those of "1", "2" and "3" whose
 * text matches none of the non-null bound values; with no such values the result is "0,1,2,3". For
 * example, bound values "2" and null give "0,1,3", and "1", "2", "3" give "0,".
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace DalnoLio
{
    public sealed class GroupValidConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null) return "0,1,2,3";

            string[] para;
            string[] def = new string[] { "1", "2", "3" };


            para = values.Where(x => x != null).Select(y => y.ToString()).ToArray();
            if (!para.Any()) return "0,1,2,3";
            string result = "0," + string.Join(",", def.Where(a => para.All(b => a != b)));
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
