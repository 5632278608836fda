/*
 * Shows or blanks a field's value in a WPF multi-binding, choosing by the field name given as the
 * converter parameter. Convert reads a boolean from values[0] and the value from values[1];
 * ConvertBack writes only to the second source.
 */
using System;
using System.Windows.Data;

namespace Poctpn3
{
    public class BindingText : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Trimmed but case-sensitive: " ma_tc " matches, "MA_TC" does not.
            var tmpPara = parameter.ToString().Trim();
            switch (tmpPara)
            {
                case "ma_tc":
                case "so_ct0":
                case "mau_hd":
                case "so_seri_hd":
                case "gc_thue":
                case "ma_thue":
                case "tk_thue_no":
                case "ma_thck":
                case "tk_thue_co":
                    bool ma_tcReadOnly = false;
                    // TryParse leaves the flag false for non-boolean text, so "True" yields "" but
                    // "abc" falls through to values[1].
                    bool.TryParse(values[0].ToString(), out ma_tcReadOnly); if (ma_tcReadOnly) return "";
                    break;
                case "ngay_ct0":
                case "thue_suat":
                case "han_tt":
                    bool dateReadOnly = false;
                    // Here a true flag yields null instead of the empty string.
                    bool.TryParse(values[0].ToString(), out dateReadOnly); if (dateReadOnly) return null;
                    break;
                default:
                    break;
            }

            return values[1];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            var tmpPara = parameter.ToString().Trim();
            switch (tmpPara)
            {
                case "ma_tc":
                case "ngay_ct0":
                case "so_ct0":
                case "mau_hd":
                case "so_seri_hd":
                case "gc_thue":
                case "ma_thue":
                case "thue_suat":
                case "tk_thue_no":
                case "ma_thck":
                case "han_tt":
                case "tk_thue_co":

                    // When this static flag is true, edits to the listed fields reach neither
                    // source; otherwise only the second source receives value.
                    if (FrmPoctpn3.IsCheckedNhieu_hdThue.Value)
                        return new object[] { Binding.DoNothing, Binding.DoNothing };
                    break;
                default:
                    break;

            }
            return new object[] { Binding.DoNothing, value };
        }
    }

}
