/*
 * Narrows a DataView to the rows whose chapter column equals the binding parameter. Without a
 * parameter or a value, the input is returned unchanged.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows.Data;

namespace Gltctm200
{
    [ValueConversion(typeof(String), typeof(bool))]
    class CharacterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter !=null && value != null)
            {
                // The value must be a DataView. ToTable copies its rows into a new table, so this
                // filter leaves the source view untouched.
                DataView dataView = (value as DataView).ToTable().DefaultView;
                dataView.RowFilter = "chapter = " + parameter.ToString();
                return dataView;
            }
            return value;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
