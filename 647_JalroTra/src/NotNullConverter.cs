/*
 * WPF binding converter that yields true for a non-empty string and false for null, empty or any
 * non-string value; ConvertBack returns the opposite test, true for null, empty or non-string
 * input.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace JalroTra
{

    /// <summary>
    /// 字串是否非空的轉換class
    /// </summary>
    public class NotNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty(value as string) == false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty(value as string);//在此做反向转换
        }
       
    }//End of class NotNullConverter
}
