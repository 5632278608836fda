using System;
using System.Globalization;
using System.Windows.Data;

namespace FXCC
{
    /// <summary>
    /// Binds a toolbar button's IsEnabled to the browse grid's Records.Count (StartUp.BrowseCommands.cs): enabled
    /// while the grid holds at least one record.
    /// </summary>
    public class IsEnableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return false;
            return System.Convert.ToInt32(value) > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
