/*
 * Turns a grid data record into a run of spaces as long as the leading whitespace of one of its
 * cell values, so indentation can be reproduced; ConvertBack is not supported.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Globalization;
using Infragistics.Windows.DataPresenter;


namespace LorlaNor
{
    public class PaddingConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value == DBNull.Value) return "";
            DataRecord item = value as DataRecord;
            if (item == null) return "";
            // The binding parameter names the field; any record without that field yields an empty
            // string.
            if (!item.Cells.Any(x => x.Field.Name == parameter.ToString())) return "";
            object val = item.Cells[parameter.ToString()].Value;
            if (val == null || val == DBNull.Value) return "";
            string str = val.ToString();
            // For a value of "   Cash", this counts 3 leading whitespace characters, so three
            // spaces are returned.
            int totalwhitespaces = str.Length - str.TrimStart().Length;
            if (totalwhitespaces < 1) return "";
            return new string(' ', totalwhitespaces);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
