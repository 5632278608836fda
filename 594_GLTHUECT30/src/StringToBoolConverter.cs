/*
 * Value converter that yields true only when the value's text equals StartupBase.M_MA_NT0, and
 * false for null or anything else; it works one way, because ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using JalroTra;
using StartupBase = JalroTra.StartupBase;

namespace GLTHUECT30
{
	internal class StringToBoolConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			bool result;
			if (value == null)
			{
				result = false;
            }
            else {
				bool flag = false;
                // The comparison is ordinal and case-sensitive, as string == is.
                if (value.ToString() == StartupBase.M_MA_NT0)
				{
					flag = true;
				}
                result = flag;
			}
			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
