/*
 * Two WPF binding converters for the voucher screen: one hands numeric formatting to
 * JalroTra.ConverterFormat, and the other decides from several bound values whether a field is
 * read-only. BindingReadonly reads a "group;field" string from the converter parameter and picks a
 * rule from those two parts. It returns a boxed bool, and a malformed parameter, an unknown group
 * or field, or a DependencyProperty.UnsetValue among the checked inputs leaves the result true.
 * Some rules also read global settings and data from SmVoucherLib.StartUpTrans. Both ConvertBack
 * methods throw, so the bindings that use these converters must be one-way.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using SmVoucherLib;

namespace INCTPXE
{
    /// <summary>
    /// Creates a new JalroTra.ConverterFormat on every call and passes all arguments through
    /// unchanged, so this class keeps no state between conversions.
    /// </summary>
    public class BindingFormatTonKho : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            JalroTra.ConverterFormat binding = new JalroTra.ConverterFormat(); // the format-to-mask converter
            return binding.Convert(value, targetType, parameter, culture);
        }

        /// <summary>
        /// Throws, so a binding that uses this converter must not write back to its source.
        /// </summary>
        public object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    /// <summary>
    /// The number and order of the bound values depend on the field named in the parameter, so each
    /// XAML MultiBinding must list its bindings in the order of the indices used below.
    /// </summary>
    public class BindingReadonly : IMultiValueConverter
    {

        #region IMultiValueConverter Members

        public object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture)
        {
            // Starts as read-only; each rule can only clear this flag when its conditions hold,
            // and every early return gives true.
            bool isReadOnly = true;
            // The parameter must be non-null; for example "CT;gia_nt" gives mPara[0] = "CT" and
            // mPara[1] = "gia_nt".
            string[] mPara = parameter.ToString().Split(';');

            // With fewer than two parts no rule can be chosen, so the field stays read-only; any
            // parts after the second are ignored.
            if (mPara.Length < 2) return true;

            switch (mPara[0])
            {
                // The PH rules parse values[0] as a flag, and the field becomes editable only when
                // that flag is true and the matching StartUpTrans setting equals "1".
                case "PH":
                    switch (mPara[1])
                    {
                        case "ong_ba":
                            if (values[0] == DependencyProperty.UnsetValue)//khi thay doi record, ShowReadOnly chua thay doi, nen readonly lai
                                return isReadOnly;
                            bool isNew = false;
                            // TryParse leaves the flag false for any text other than "True" or
                            // "False", and DBNull gives empty text, so DBNull also counts as
                            // false.
                            bool.TryParse(values[0].ToString(), out isNew);
                            if (isNew && SmVoucherLib.StartUpTrans.M_ong_ba.Equals("1"))
                                if (isNew)
                                    isReadOnly = false;
                            break;
                        // Same rule as ong_ba, but gated by StartUpTrans.M_ngay_lct.
                        case "ngay_lct":
                            if (values[0] == DependencyProperty.UnsetValue)//khi thay doi record, ShowReadOnly chua thay doi, nen readonly lai
                                return isReadOnly;
                            bool isNewd = false;
                            bool.TryParse(values[0].ToString(), out isNewd);
                            if (isNewd && SmVoucherLib.StartUpTrans.M_ngay_lct.Equals("1"))
                                if (isNewd)
                                    isReadOnly = false;
                            break;
                    }
                    break;
                case "CT":

                    switch (mPara[1])
                    {
                        // Editable when values[0] parses as true and values[1] is neither DBNull
                        // nor blank after trimming; for example ("True", "X") unlocks the field,
                        // while ("True", "  ") does not.
                        case "so_luong":
                            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)//khi thay doi record, ShowReadOnly chua thay doi, nen readonly lai
                                return isReadOnly;

                            bool isNew = false;
                            bool.TryParse(values[0].ToString(), out isNew);
                            if (isNew && (values[1] != DBNull.Value) && !string.IsNullOrEmpty(values[1].ToString().Trim()))
                                isReadOnly = false;
                            break;
                        // Uses values[0] to values[4]. values[1] must parse as true, or the field
                        // stays locked. After that, two separate tests can each unlock it.
                        case "gia_nt":
                            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue
                                || values[2] == DependencyProperty.UnsetValue || values[3] == DependencyProperty.UnsetValue || values[4] == DependencyProperty.UnsetValue)//khi thay doi record, ShowReadOnly chua thay doi, nen readonly lai
                                return isReadOnly;

                            bool isNew1 = false;
                            bool.TryParse(values[1].ToString(), out isNew1);
                            if (!isNew1)
                                return isReadOnly;

                            bool isNew2 = false;
                            bool.TryParse(values[0].ToString(), out isNew2);
                            // A non-numeric values[4] leaves the code at 0, which matches none of
                            // the codes 1, 2 or 4 tested below.
                            int noco_tien = 0; int.TryParse(values[4].ToString(), out noco_tien);
                            int nhvt = 0;
                            // First test: values[3] equals 1, the code is 2, and values[2] is a
                            // non-zero value. The DBNull and empty checks short-circuit before the
                            // cast, which needs values[2] to be a boxed decimal.
                            if (int.TryParse(values[3].ToString(), out nhvt) && nhvt == 1
                                && noco_tien == 2 && (values[2] != DBNull.Value) && (!string.IsNullOrEmpty(values[2].ToString()))
                                && ((decimal)values[2]) != 0)
                                isReadOnly = false;
                            // This test runs after the first and can only clear the flag, so
                            // either test alone makes the field editable.
                            if (isNew2 && (noco_tien == 1 || noco_tien == 4))
                                isReadOnly = false;
                            break;
                        // Uses seven values: [0] and [1] are multiplied as quantity and price,
                        // [2], [3] and [6] are flags, [4] is compared with 1, and [5] is a code.
                        case "tien_nt":
                            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue || values[2] == DependencyProperty.UnsetValue
                                || values[3] == DependencyProperty.UnsetValue || values[4] == DependencyProperty.UnsetValue || values[5] == DependencyProperty.UnsetValue)//khi thay doi record, ShowReadOnly chua thay doi, nen readonly lai
                                return isReadOnly;
                            // values[3] must parse as true, or the field stays read-only.
                            bool isNText = false;
                            bool.TryParse(values[3].ToString(), out isNText);
                            if (!isNText)
                                return isReadOnly;

                            double so_luong = 0, gia_nt = 0;
                            bool isNew3 = false;
                            bool isNCT = false;

                            bool.TryParse(values[2].ToString(), out isNew3);
                            bool.TryParse(values[6].ToString(), out isNCT);
                            double.TryParse(values[0].ToString(), out so_luong);
                            double.TryParse(values[1].ToString(), out gia_nt);

                            int noc_tien = 0; int.TryParse(values[5].ToString(), out noc_tien);
                            int nhvts = 0;
                            // Stays locked unless values[4] is 1. When values[2] is not true, it
                            // also stays locked unless quantity times price is zero: 5 × 2.5 =
                            // 12.5 keeps it read-only, while 0 × 2.5 = 0 lets it through.
                            if (!int.TryParse(values[4].ToString(), out nhvts) || nhvts != 1
                                || (!isNew3 && (so_luong * gia_nt) != 0))
                                return isReadOnly;
                            // Code 1 or 4 needs values[6] to be true, code 2 unlocks whatever
                            // values[6] holds, and any other code leaves the field read-only.
                            if (isNCT && (noc_tien == 1 || noc_tien == 4))
                                isReadOnly = false;
                            else if (noc_tien == 2)
                                isReadOnly = false;
                            break;
                        // Uses values[0] to values[6], all of which must be set, and values[2]
                        // must parse as true.
                        case "gia":
                            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue || values[2] == DependencyProperty.UnsetValue
                                || values[3] == DependencyProperty.UnsetValue || values[4] == DependencyProperty.UnsetValue || values[5] == DependencyProperty.UnsetValue
                                || values[6] == DependencyProperty.UnsetValue)//khi thay doi record, ShowReadOnly chua thay doi, nen readonly lai
                                return isReadOnly;
                            bool isNText1 = false;
                            bool.TryParse(values[2].ToString(), out isNText1);
                            if (!isNText1)
                                return isReadOnly;
                            decimal so_luong1 = 0, ty_gia = 0;
                            bool isNew4 = false;
                            bool.TryParse(values[1].ToString(), out isNew4);
                            int noco_tien1 = 0; int.TryParse(values[6].ToString(), out noco_tien1);
                            decimal.TryParse(values[0].ToString(), out so_luong1);
                            // The rate is not a bound value: it is taken from column ty_gia of the
                            // first row of the first table's DefaultView in StartUpTrans.DsTrans.
                            // That view must hold at least one row when this runs, and a change to
                            // the rate alone does not re-run the binding.
                            decimal.TryParse(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);
                            int nhvt1 = 0;
                            // Unlocks when values[5] is 1, the code is 2, quantity times rate is
                            // zero and values[4] is a non-zero decimal; quantity 3 with rate 0
                            // gives 0 and passes, while quantity 3 with rate 23 gives 69 and does
                            // not.
                            if (int.TryParse(values[5].ToString(), out nhvt1) && nhvt1 == 1
                                && noco_tien1 == 2 && (so_luong1 * ty_gia) == 0
                                && (values[4] != DBNull.Value) && (!string.IsNullOrEmpty(values[4].ToString()))
                                && ((decimal)values[4]) != 0)
                                isReadOnly = false;
                            // Code 1 or 4 together with a true values[1] also unlocks the field,
                            // independently of the test above.
                            if (isNew4 && (noco_tien1 == 1 || noco_tien1 == 4))
                                isReadOnly = false;
                            break;
                        case "tien":
                            // Unlike the other cases the guard is inverted: the rule runs only
                            // when values[0] to values[5] are all set, and otherwise the result
                            // stays true.
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue && values[2] != DependencyProperty.UnsetValue
                                && values[3] != DependencyProperty.UnsetValue && values[4] != DependencyProperty.UnsetValue && values[5] != DependencyProperty.UnsetValue)
                            {
                                bool isNText2 = false;
                                bool.TryParse(values[3].ToString(), out isNText2);
                                if (!isNText2)
                                    return isReadOnly;
                                double so_luong2 = 0, gia_nt2 = 0;
                                bool isNew5 = false;
                                bool isNTien = false;
                                double.TryParse(values[0].ToString(), out so_luong2);
                                double.TryParse(values[1].ToString(), out gia_nt2);
                                bool.TryParse(values[2].ToString(), out isNew5);
                                bool.TryParse(values[7].ToString(), out isNTien);
                                int noco_tien2 = 0;
                                int.TryParse(values[6].ToString(), out noco_tien2);

                                int nhvt2 = 0;
                                // Same gate as tien_nt: values[5] must be 1, and for a row where
                                // values[2] is not true, quantity times price must be zero.
                                if (!int.TryParse(values[5].ToString(), out nhvt2) || nhvt2 != 1
                                    || (!isNew5 && (so_luong2 * gia_nt2) != 0))
                                    return isReadOnly;
                                // values[7] gates codes 1 and 4, while code 2 unlocks on its own.
                                if (isNTien && (noco_tien2 == 1 || noco_tien2 == 4))
                                    isReadOnly = false;
                                else if (noco_tien2 == 2)
                                    isReadOnly = false;
                            }
                            else if (values[0] == DependencyProperty.UnsetValue)//khi thay doi record, ShowReadOnly chua thay doi, nen readonly lai
                                isReadOnly = true;

                            break;
                        // Editable only when values[1] parses as true and values[0] is the integer
                        // 1.
                        case "tk_co":
                            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)//khi thay doi record, ShowReadOnly chua thay doi, nen readonly lai
                                return isReadOnly;
                            bool isCopy = false;
                            bool.TryParse(values[1].ToString(), out isCopy);
                            if (!isCopy)
                                return isReadOnly;

                            int tinh_chat = 0;
                            if (int.TryParse(values[0].ToString(), out tinh_chat) && tinh_chat == 1)
                                isReadOnly = false;
                            break;
                        case "ma_nx_i":
                            // When both values are set and values[1] is true, the result is
                            // values[0] itself, which must then be a boxed bool; when values[1] is
                            // false the field stays read-only.
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                bool isPOAgent = false;
                                bool.TryParse(values[1].ToString(), out isPOAgent);
                                if (isPOAgent)
                                    isReadOnly = (bool)values[0];
                            }
                            else
                            {
                                // If values[0] is unset but values[1] is set and true, the field
                                // is editable.
                                bool isPOAgentE = false;
                                if (values[1] != DependencyProperty.UnsetValue)
                                    bool.TryParse(values[1].ToString(), out isPOAgentE);
                                if (isPOAgentE)
                                    isReadOnly = false;
                            }
                            break;
                    }
                    break;
            }
            // Also reached for group or field names that no case handles, which gives true.
            return isReadOnly;
        }

        /// <summary>
        /// Throws, because the read-only state is only computed from the data and never written
        /// back.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

}
