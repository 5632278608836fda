/*
 * Subtracts the second bound value from the first, each parsed from its string form as a decimal.
 * Example: "1500" and "400" give 1100. Converting back throws.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace ARSD2KH.Converter
{
	/// <summary>
	/// SoTienConPhaiTraConverter
	/// </summary>
	class SoTienConPhaiTraConverter : IMultiValueConverter 
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// decimal.Parse here uses the current thread culture, not the culture argument.
			// Non-numeric text throws FormatException.
			var soTien = decimal.Parse(values[0].ToString());
			var soTienDaThanhToan = decimal.Parse(values[1].ToString());
			return soTien - soTienDaThanhToan;
		}

		/// <summary>
		/// ConvertBack
		/// </summary>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
