/*
 * Multi-binding converter that returns a boolean for a field tag passed as the converter
 * parameter. The result is true unless FrmApctpn9.IsInEditMode is true and that tag's rule,
 * applied to the bound values, sets it to false. The bound values are read by position, so each
 * tag expects its bindings in a fixed order. Conversion back is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using SmVoucherLib;

namespace Apctpn9
{
    public class BindingReadOnly : IMultiValueConverter
    {

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool _flag = true;
            // IsInEditMode is a nullable flag; null or false, or a missing parameter, skips every
            // rule and leaves the result true.
            if (FrmApctpn9.IsInEditMode != null && FrmApctpn9.IsInEditMode.Value == true && parameter != null)
            {
                string _tag = parameter.ToString();
                switch (_tag)
                {
                    case "ma_kh_i":
                    case "ngay_ct0":
                    case "so_ct0":
                    case "so_seri0":
                    case "han_tt":
                        // A value of 1 gives false; 0, any other number or unparsable text leaves
                        // true, because TryParse leaves _temp at 0.
                        if (values[0] != DependencyProperty.UnsetValue)
                        {
                            int _temp = 0;
                            int.TryParse(values[0].ToString(), out _temp);
                            if (_temp == 1)
                            {
                                _flag = false;
                            }
                        }
                        break;

                    case "ps_no":
                    case "ps_co":
                        // All four bound values must be set before the rule applies; otherwise the
                        // result stays true.
                        if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue && values[2] != DependencyProperty.UnsetValue && values[3] != DependencyProperty.UnsetValue)
                        {
                            decimal _no = 0;
                            decimal _nos = 0;
                            bool _nt = false;
                            bool.TryParse(values[2].ToString(), out _nt);
                            decimal.TryParse(values[0].ToString(), out _no);
                            decimal.TryParse(values[1].ToString(), out _nos);
                            decimal _tyGia = 0;
                            // The rate comes from the first row of the master table's current
                            // view, so it follows whatever filter and sort that view has.
                            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out _tyGia);
                            // Example: amounts 0 and 0 give false; 100 and 0 with the flag false
                            // and a rate of 23000 give true; any nonzero rate with the flag true
                            // still gives false.
                            if ((_no == 0 && _nos == 0) || _nt == true || _tyGia == 0)
                            {
                                _flag = false;
                            }
                        }
                        break;
                    case "t_thue":
                        if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue && values[2] != DependencyProperty.UnsetValue)
                        {
                            decimal _so_luong = 0;
                            decimal _gia = 0;
                            bool _ck_nt = false;
                            decimal.TryParse(values[0].ToString(), out _so_luong);
                            decimal.TryParse(values[1].ToString(), out _gia);
                            bool.TryParse(values[2].ToString(), out _ck_nt);
                            // Example: quantity 5 and price 0 multiply to 0 and give false, as
                            // does a true flag whatever the product.
                            if (_ck_nt == true || (_so_luong * _gia) == 0)
                            {
                                _flag = false;
                            }
                        }
                        break;
                    case "ma_kh2":
                        if (values[0] != DependencyProperty.UnsetValue)
                        {
                            decimal _temp = 0;
                            // Parsed as decimal here, so text such as 1 gives false, while
                            // unparsable text stays 0 and leaves the result true.
                            decimal.TryParse(values[0].ToString(), out _temp);
                            if (_temp == 1)
                            {
                                _flag = false;
                            }
                        }
                        break;
                    case "ten_kh":
                        string _ten_kh = string.Empty;
                        // Whitespace-only text counts as empty and gives false; any other text
                        // gives true.
                        _ten_kh = values[0].ToString().Trim();
                        if (string.IsNullOrEmpty(_ten_kh))
                        {
                            _flag = false;
                        }
                        else
                        {
                            _flag = true;
                        }
                        break;
                    case "dia_chi":
                        string _xung_ho = string.Empty;
                        string _ten_kh1 = string.Empty;
                        _xung_ho = values[2].ToString().Trim();
                        _ten_kh1 = values[0].ToString().Trim();
                        // Both the first and third bound values must be non-blank for true;
                        // values[1] is not read by this rule.
                        if (string.IsNullOrEmpty(_ten_kh1) || string.IsNullOrEmpty(_xung_ho) == true)
                        {
                            _flag = false;
                        }
                        else
                        {
                            _flag = true;
                        }
                        break;
                    case "ma_so_thue":
                        string _xung_ho2 = string.Empty;
                        string _ten_kh2 = string.Empty;
                        _xung_ho2 = values[2].ToString().Trim();
                        _ten_kh2 = values[0].ToString().Trim();
                        if (string.IsNullOrEmpty(_ten_kh2) || string.IsNullOrEmpty(_xung_ho2))
                        {
                            _flag = false;
                        }
                        else
                        {
                            _flag = true;
                        }
                        break;
                    // Tags not listed keep the default true.
                    default:
                        break;
                }
            }
            return _flag;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
