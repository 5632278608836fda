/*
 * Computes a one-way logical AND for a WPF multi-binding: values[0] must parse as true, and a
 * parameter like "GT;ten_vt" naming one of the listed fields also requires values[1] to parse as
 * true.
 */
using System;
using System.Windows.Data;
namespace Poctpn3
{
    public class BooleanAndConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool returnTmp = false;
            bool.TryParse(values[0].ToString(), out returnTmp);
            if (returnTmp == false) return false;

            var tmpPara = parameter.ToString().Trim().Split(';');

            // The first ';'-separated token is compared case-insensitively, as is the field name,
            // so "gt;Ghi_chu" with values "True","False" returns false.
            switch (tmpPara[0].ToUpper())
            {
                case "GT":
                    switch (tmpPara[1].ToLower())
                    {
                        case "ngay_ct0":
                        case "so_seri0":
                        case "ten_vt":
                        case "ghi_chu":
                        case "ma_tracuu":
                            bool smm = false;
                            bool.TryParse(values[1].ToString(), out smm);
                            if (smm == false) return false;

                            return true;
                    }
                    break;
                default:
                    break;
            }

            // Any other parameter, or an unlisted field under GT, needs only values[0].
            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
