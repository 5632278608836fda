/*
 * One-way WPF converter that ignores its value, target type, parameter and culture and always
 * returns the mask rule "{double:-6.5}"; ConvertBack throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using DalnoLio;
using LorlaNor;
using SmErrorLib;

namespace COSXLSX.COSLSPNK
{
    class FormatToMaskConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string _rules = "{double:-6.5}";
            return _rules;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
