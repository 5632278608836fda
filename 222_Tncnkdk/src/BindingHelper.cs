/*
 * Value converters for WPF bindings that turn bound values into a status caption, read-only flags
 * and checkbox booleans. None keeps its own state; BindingReadOnly and BindingReadonly read shared
 * static settings instead (FrmTncnkdk.IsInEditMode, the header row of StartUpTrans.DsTrans,
 * StartUpTrans.M_ong_ba and M_ngay_lct, StartUp.M_bp_bh), so their results depend on those being
 * set before the binding is evaluated. Read-only results are true by default and become false only
 * in the specific cases each converter checks.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using SmVoucherLib;

namespace Tncnkdk
{
    class BindingTextStatus : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is cast directly, so anything that is not a boxed bool throws
            // InvalidCastException; true gives the first caption and false the second.
            if ((bool)value)
                return "Xử lý";
            return "Trạng thái";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    class BindingReadOnly : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool isReadOnly = true;
            // Outside edit mode every field is read-only, including when IsInEditMode has no
            // value.
            if (FrmTncnkdk.IsInEditMode == null || !FrmTncnkdk.IsInEditMode.Value) return true;
            // A null parameter or one not listed below leaves isReadOnly at true.
            if (parameter != null)
            {
                string s = parameter.ToString();
                switch (s)
                {
                    case "tien_nt":
                        {
                            isReadOnly = false;
                            break;
                        }
                    case "tien":
                    case "tien_tt":
                    case "tien_gt":
                    case "thue":
                        {

                            decimal tien = 0;
                            decimal tygia = 0;
                            var isCalc = false;
                            // values[0] is the amount and values[1] a flag; failed parses leave 0
                            // and false. ty_gia comes from the first row of the header view, so
                            // that view must not be empty.
                            decimal.TryParse(values[0].ToString(), out tien);
                            bool.TryParse(values[1].ToString(), out isCalc);
                            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out tygia);
                            // Editable when the amount times ty_gia is zero or the flag is set.
                            // Example: tien 100, ty_gia 0 gives 0, so editable; tien 100, ty_gia
                            // 23000 and flag false gives a nonzero product, so read-only.
                            if (tien * tygia == 0 || isCalc)
                                isReadOnly = false;
                            break;
                        }
                    case "thue_nt":
                        {
                            bool isCalc = false;
                            // Here values[0] is the flag itself, and the field is editable only
                            // when it parses to true.
                            bool.TryParse(values[0].ToString(), out isCalc);
                            if (isCalc)
                                isReadOnly = false;
                            break;
                        }
                }
            }
            return isReadOnly;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    public class CheckBoxConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                    object parameter, CultureInfo culture)
        {
            int val = 0;
            // Only a value whose text parses to the integer 1 is checked; unparsable text, 0 and
            // other numbers all give false, and a null value throws on ToString.
            Int32.TryParse(value.ToString(), out val);
            return val == 1 ? true : false;
        }
        public object ConvertBack(object value, Type targetType,
                        object parameter, CultureInfo culture)
        {

            // bool.Parse throws on text other than True or False, so only real boolean values
            // should flow back.
            return bool.Parse(value.ToString()) ? 1 : 0;
        }
    }
    public class BindingReadonly : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var b = false;
            bool.TryParse(value.ToString(), out b);
            // The parameter has the form "group;field", e.g. "PH;ma_bp"; with fewer than two parts
            // the field stays read-only.
            string[] param = parameter.ToString().Split(';');
            if (param.Length < 2) return true;
            switch (param[0])
            {
                case "PH":
                    switch (param[1])
                    {
                        case "ong_ba":
                            if (b)
                            {
                                // A field becomes editable only when the bound value is true and
                                // the matching setting is on. Example: "PH;ngay_lct" with value
                                // true and M_ngay_lct "1" returns false; either condition failing
                                // falls through to true.
                                if (SmVoucherLib.StartUpTrans.M_ong_ba.Equals("1"))
                                {
                                    return false;
                                }
                            }
                            break;
                        case "ngay_lct":
                            if (b)
                            {
                                if (SmVoucherLib.StartUpTrans.M_ngay_lct.Equals("1"))
                                {
                                    return false;
                                }
                            }
                            break;
                        case "ma_bp":
                            if (b)
                            {
                                if (StartUp.M_bp_bh == 1)
                                {
                                    return false;
                                }
                            }
                            break;
                    }

                    break;
            }

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returning null from ConvertBack means this converter never writes a value back to
            // the source.
            return null;
        }
    }
}
