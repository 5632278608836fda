/*
 * Supplies WPF value converters for the data bindings on the voucher form. One turns a boolean
 * into one of two fixed labels, and another reports whether a bound value's trimmed text is empty.
 * The multi-value converter decides, field by field, whether an input should be read-only. It
 * combines the bound values with static settings from StartUp and StartUpTrans and with the form's
 * edit-mode flag. The binding's ConverterParameter picks the field as a group and a field name
 * separated by a semicolon, and each field expects its bound values at fixed positions. None of
 * the converters implements ConvertBack, so every binding using them must flow only from source to
 * target.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using SmVoucherLib;

namespace SOCTPN4
{
    /// <summary>
    /// Maps a boolean source to a label: the first string for true, the second for false. The value
    /// is unboxed directly, so a null or non-boolean source makes the cast throw rather than pick a
    /// label.
    /// </summary>
    internal class BindingTextStatus : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value)
                return "Xử lý";
            else
                return "Trạng thái";
        }
        /// <summary>
        /// Throws, so any binding using this converter must be one-way; a two-way binding would
        /// raise this exception as soon as the target pushes a value back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    /// <summary>
    /// Returns true whenever the form is not in edit mode, so true marks a locked input and false
    /// an editable one. The values array is positional: what each index means depends on the field
    /// named in the parameter. A binding must therefore supply its values in the exact order the
    /// matching case reads them, and enough of them for the highest index that case touches.
    /// </summary>
    internal class BindingReadonly : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // kq starts true, so true is the result for any case that breaks without assigning it,
            // including those that bail out on unset values, and for any unknown group or field
            // name.
            bool kq = true;
            // A null flag does not short-circuit; only an explicit false returns true before any
            // field logic runs.
            if (FrmSOCTPN4.IsInEditMode != null)
                if (!FrmSOCTPN4.IsInEditMode.Value)
                    return true;

            // The parameter is split into group and field name; for example "CT;gia_nt" gives
            // ["CT","gia_nt"]. Calling ToString on a null parameter throws.
            string[] getFieldWhere = parameter.ToString().Split(';');
            // A parameter without a semicolon cannot name a field, so the input is treated as
            // locked.
            if (getFieldWhere.Length < 2)
                return true;
            switch (getFieldWhere[0])
            {
                case "PH":
                    switch (getFieldWhere[1])
                    {
                        // ong_ba reads three flags. Only when both the first and third parse as
                        // true does the second flag decide the result. Example: true, false, true
                        // gives false, while false, false, true keeps true.
                        case "ong_ba":
                            // WPF passes DependencyProperty.UnsetValue for a binding that has not
                            // produced a value yet; breaking here leaves kq at true.
                            if (values[0] == DependencyProperty.UnsetValue)
                                break;
                            bool xuatGop1 = false, xuatGopVAT2 = false;
                            // bool.TryParse writes false when the text is not a boolean, so
                            // unparsable or blank values count as false here and in every case
                            // below.
                            bool.TryParse(values[0].ToString(), out xuatGop1);
                            bool.TryParse(values[1].ToString(), out xuatGopVAT2);
                            bool checkCt = false;
                            bool.TryParse(values[2].ToString(), out checkCt);
                            if (xuatGop1 && checkCt)
                                kq = xuatGopVAT2;
                            break;
                        case "ngay_lct":
                            if (values[0] == DependencyProperty.UnsetValue)
                                break;
                            bool xuatGop_1 = false;
                            bool.TryParse(values[0].ToString(), out xuatGop_1);
                            // Editable only when the first flag is true and the static
                            // StartUpTrans setting is exactly "1"; any other combination keeps
                            // true.
                            if (xuatGop_1 && StartUpTrans.M_ngay_lct.Equals("1"))
                                kq = false;
                            break;
                        case "ma_bp":
                            if (values[0] == DependencyProperty.UnsetValue)
                                break;
                            bool xuatGopBp_0 = false;
                            bool.TryParse(values[0].ToString(), out xuatGopBp_0);
                            // Same shape as ngay_lct, but the setting comes from StartUp.M_bp_bh
                            // converted to text.
                            if (xuatGopBp_0 && StartUp.M_bp_bh.ToString().Equals("1"))
                                kq = false;
                            break;
                        case "ma_tc":
                            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
                                break;
                            bool xuatGop_2 = false;
                            bool.TryParse(values[0].ToString(), out xuatGop_2);
                            bool showVoucherCheck_ = false;
                            // The second value counts as set only when its text is exactly "1"; a
                            // true first flag together with it makes the field editable.
                            if (values[1].ToString().Equals("1"))
                                showVoucherCheck_ = true;
                            if (xuatGop_2 && showVoucherCheck_)
                                kq = false;
                            break;
                        case "T_thue":
                        case "T_thue_nt":
                            // When the multi-tax setting is "1", both tax totals are locked before
                            // the bound values are even looked at.
                            if (StartUp.M_MUTI_TAX_HDDT == "1")
                                return true;
                            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
                                break;
                            bool xuatGop_3 = false;
                            bool.TryParse(values[0].ToString(), out xuatGop_3);
                            bool showVoucherCheck_1t = false;
                            if (values[1].ToString().Equals("1"))
                                showVoucherCheck_1t = true;
                            if (xuatGop_3 && showVoucherCheck_1t)
                                kq = false;
                            break;
                        // xu_ly_hddt returns directly instead of using kq. It is editable only
                        // when all three values are set, the second parses as false and the third
                        // parses as the integer 1. Every other combination, including any unset
                        // value, returns true.
                        case "xu_ly_hddt":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue && values[2] != DependencyProperty.UnsetValue)
                            {
                                bool xuatGop_4 = false;
                                bool.TryParse(values[1].ToString(), out xuatGop_4);
                                int xly_Hd_Dt_0 = 0;
                                // int.TryParse writes 0 on failure, so a blank or non-numeric
                                // third value never equals 1.
                                int.TryParse(values[2].ToString(), out xly_Hd_Dt_0);
                                if (xuatGop_4 == false && xly_Hd_Dt_0 == 1)
                                    return false;
                            }
                            return true;
                        case "ht_tt":
                            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
                                break;
                            bool xuatGop3 = false, xuatGopVAT4 = false, ht_tt_1 = false;
                            bool.TryParse(values[0].ToString(), out xuatGop3);
                            bool.TryParse(values[1].ToString(), out xuatGopVAT4);
                            bool.TryParse(values[2].ToString(), out ht_tt_1);
                            // kq is reset to true. If the second flag is true, the field becomes
                            // editable only when the first and third flags are both true. If the
                            // second is false, a true first flag alone makes it editable. Example:
                            // true, true, false gives true; true, false, anything gives false.
                            kq = true;
                            if (xuatGopVAT4)
                            {
                                if (xuatGop3)
                                    if (ht_tt_1)
                                        kq = false;
                            }
                            else if (xuatGop3)
                                kq = false;
                            break;
                    }
                    break;
                // Fields of the detail lines. Most cases share two early exits, each returning
                // true before any field-specific test: StartUp.IsReadOnlyByType with the field
                // name and a type value, and a value whose trimmed text is "90". The index each
                // case uses for these varies.
                case "CT":
                    switch (getFieldWhere[1])
                    {
                        case "gia_nt2":
                            // A true flag at index 4 locks the field before any other check. After
                            // the type check on index 2 and the "90" check on index 3, any
                            // non-zero first value makes it editable. Example: "12.5" gives false;
                            // "0" or unparsable text gives true.
                            bool Gia_nt_AllowEmty_ = false;
                            bool.TryParse(values[4].ToString(), out Gia_nt_AllowEmty_);
                            if (Gia_nt_AllowEmty_)
                                return true;
                            if (StartUp.IsReadOnlyByType(getFieldWhere[1], values[2].ToString().Trim()))
                                return true;
                            if (values[3].ToString().Trim() == "90")
                                return true;

                            decimal gia_nt1_ = 0;
                            // decimal.TryParse writes 0 when the text is not a number, so a blank
                            // value behaves like zero here and in the numeric cases below.
                            decimal.TryParse(values[0].ToString(), out gia_nt1_);
                            if (gia_nt1_ != 0)
                                kq = false;
                            break;
                        case "tien_nt2":
                            if (StartUp.IsReadOnlyByType(getFieldWhere[1], values[4].ToString().Trim()))
                                return true;
                            decimal so_luong2_ = 0;
                            decimal gia_nt2_ = 0;
                            bool tien_nt2_AllowEmty_ = false;
                            bool checktien_nt2_AllowEmty_ = false;
                            // The flag at index 5 is tested before the numbers are parsed, so a
                            // true flag locks the field whatever the numbers are.
                            bool.TryParse(values[5].ToString(), out checktien_nt2_AllowEmty_);
                            if (checktien_nt2_AllowEmty_)
                                return true;
                            decimal.TryParse(values[0].ToString(), out so_luong2_);
                            decimal.TryParse(values[1].ToString(), out gia_nt2_);
                            bool.TryParse(values[2].ToString(), out tien_nt2_AllowEmty_);
                            // Editable when quantity is zero, when quantity times price is zero,
                            // or when the flag at index 2 is true. Example: quantity 2 and price 0
                            // multiply to 0, giving false; quantity 2 and price 3 with a false
                            // flag give true.
                            if (so_luong2_ == 0 || so_luong2_ * gia_nt2_ == 0 || tien_nt2_AllowEmty_)
                                kq = false;
                            break;
                        case "2DVT":
                            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
                                break;
                            bool warehouse_visible_ = false;
                            bool.TryParse(values[0].ToString(), out warehouse_visible_);
                            bool FC_3_column_visible_ = false;
                            bool.TryParse(values[1].ToString(), out FC_3_column_visible_);
                            // Locked when the first flag is false or when the type check on index
                            // 2 matches.
                            if (warehouse_visible_ == false || StartUp.IsReadOnlyByType(getFieldWhere[1], values[2].ToString().Trim()))
                                return true;
                            if (values[5].ToString().Trim() == "90")
                                return true;
                            string unit_id_ = values[3].ToString().Trim();
                            string main_unit_id_ = values[4].ToString().Trim();
                            // Editable only when the second flag is true and the main unit at
                            // index 4 is non-blank; otherwise the break keeps true.
                            if (FC_3_column_visible_ && main_unit_id_ != "")
                                return false;
                            break;
                        case "ck_nt":
                            if (StartUp.IsReadOnlyByType(getFieldWhere[1], values[4].ToString().Trim()))
                                return true;
                            if (values[5].ToString().Trim() == "90")
                                return true;
                            bool ck_nt_AllowEmty_ = false;
                            bool.TryParse(values[6].ToString(), out ck_nt_AllowEmty_);
                            if (ck_nt_AllowEmty_)
                                return true;
                            bool ck_nt_0_AllowEmty_ = false;
                            bool.TryParse(values[2].ToString(), out ck_nt_0_AllowEmty_);
                            string ck_nt_0 = values[3].ToString().Trim();
                            // Any trimmed value at index 3 other than exactly "0" locks the field.
                            // When it is "0", a true flag at index 2 makes the field editable.
                            if (ck_nt_0 != "0")
                                return true;
                            if (ck_nt_0_AllowEmty_)
                                kq = false;
                            break;
                        case "ck":
                            // Uses the same three gates as ck_nt at indices 6, 7 and 8, then
                            // requires the text at index 5 to be "0" to continue.
                            if (StartUp.IsReadOnlyByType(getFieldWhere[1], values[6].ToString().Trim()))
                                return true;
                            if (values[7].ToString().Trim() == "90")
                                return true;
                            bool ck_AllowEmty_ = false;
                            bool.TryParse(values[8].ToString(), out ck_AllowEmty_);
                            if (ck_AllowEmty_)
                                return true;
                            decimal ck_nt_1 = 0, ty_gia_1 = 0;
                            bool ma_ngt_AllowEmty = false;
                            decimal.TryParse(values[0].ToString(), out ck_nt_1);
                            bool.TryParse(values[1].ToString(), out ma_ngt_AllowEmty);
                            bool ma_vt_ = false;
                            bool.TryParse(values[4].ToString(), out ma_vt_);
                            string ck_1_ = values[5].ToString().Trim();
                            if (ck_1_ != "0")
                                return true;
                            // The exchange rate comes from the first row of the first table's
                            // default view in StartUpTrans.DsTrans. That view must hold at least
                            // one row, or the indexer throws.
                            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia_1);
                            // When the flag at index 4 is true, either condition makes the field
                            // editable: a zero product of the amount and the rate, or a true flag
                            // at index 1. Example: amount 5 with rate 0 multiply to 0, giving
                            // false.
                            if (ma_vt_)
                                if (ck_nt_1 * ty_gia_1 == 0 || ma_ngt_AllowEmty)
                                    kq = false;
                            break;
                        case "thue_nt":
                            if (StartUp.IsReadOnlyByType(getFieldWhere[1], values[3].ToString().Trim()))
                                return true;
                            if (values[4].ToString().Trim() == "90")
                                return true;
                            bool thue_nt_ALLOW_EMPTY_ = false;
                            bool.TryParse(values[5].ToString(), out thue_nt_ALLOW_EMPTY_);
                            if (thue_nt_ALLOW_EMPTY_)
                                return true;
                            decimal thue_nt_ = 0;
                            bool ma_ngt__ = false;
                            bool.TryParse(values[1].ToString(), out ma_ngt__);
                            bool ma_thue_ = false;
                            bool.TryParse(values[2].ToString(), out ma_thue_);
                            decimal.TryParse(values[0].ToString(), out thue_nt_);
                            // With the flag at index 2 true, either a zero tax value or a true
                            // flag at index 1 makes the field editable. Example: flags false and
                            // true with value 0 give false.
                            if (ma_thue_)
                                if (thue_nt_ == 0.0M || ma_ngt__)
                                    kq = false;
                            break;
                        case "thue":
                            if (StartUp.IsReadOnlyByType(getFieldWhere[1], values[4].ToString().Trim()))
                                return true;
                            if (values[5].ToString().Trim() == "90")
                                return true;
                            bool so_tien_nt_ALLOW_EMPTY_ = false;
                            bool.TryParse(values[6].ToString(), out so_tien_nt_ALLOW_EMPTY_);
                            if (so_tien_nt_ALLOW_EMPTY_)
                                return true;
                            decimal thue_ = 0;
                            bool ma_ngt = false, ma_thue = false;
                            bool.TryParse(values[1].ToString(), out ma_ngt);
                            bool.TryParse(values[2].ToString(), out ma_thue);
                            decimal.TryParse(values[0].ToString(), out thue_);
                            bool ma_vt = false;
                            // ma_vt is parsed from index 2, the same index as ma_thue. The test
                            // therefore needs index 2 true; then either a zero tax amount or a
                            // true flag at index 1 makes the field editable.
                            bool.TryParse(values[2].ToString(), out ma_vt);
                            if (ma_vt)
                                if (thue_ == 0.0M || (ma_ngt && ma_thue))
                                    kq = false;
                            break;
                        case "gia_nt":
                            if (StartUp.IsReadOnlyByType(getFieldWhere[1], values[4].ToString().Trim()))
                                return true;
                            if (values[5].ToString().Trim() == "90")
                                return true;
                            // ty_gia starts at 1, but decimal.TryParse overwrites it with 0 when
                            // index 2 is not a number.
                            decimal gia_nt = 0, ty_gia = 1;
                            bool bGia_nt = false;
                            decimal.TryParse(values[0].ToString(), out gia_nt);
                            bool.TryParse(values[1].ToString(), out bGia_nt);
                            decimal.TryParse(values[2].ToString(), out ty_gia);
                            // When the flag at index 1 is true, a value of 1 or 4 at index 2 gives
                            // true and anything else false; a false flag always gives false.
                            // Example: flag true with "4" gives true, with "2" gives false.
                            if (bGia_nt)
                            {
                                if (ty_gia == 1 || ty_gia == 4)
                                    kq = true;
                                else
                                    kq = false;
                            }
                            else
                            {
                                kq = false;
                            }
                            break;
                        case "tien_nt":
                            if (StartUp.IsReadOnlyByType(getFieldWhere[1], values[6].ToString().Trim()))
                                return true;
                            if (values[7].ToString().Trim() == "90")
                                return true;
                            decimal tien_nt = 0, so_luong = 0, gia_nt3 = 1;
                            bool bSo_luong = false, sldestination = false;
                            decimal.TryParse(values[0].ToString(), out tien_nt);
                            decimal.TryParse(values[1].ToString(), out so_luong);
                            bool.TryParse(values[2].ToString(), out bSo_luong);
                            bool.TryParse(values[3].ToString(), out sldestination);
                            decimal.TryParse(values[4].ToString(), out gia_nt3);
                            // Because && binds tighter than ||, this reads as ((price 1 and
                            // destination flag false and amount non-zero) or price 0) and quantity
                            // 0. Example: price 0 with quantity 0 gives false, and price 0 with
                            // quantity 3 gives true. Price 1, flag false, amount 50 and quantity 0
                            // also give false.
                            if ((gia_nt3 == 1 && sldestination == false && tien_nt != 0 || gia_nt3 == 0) && so_luong == 0)
                                kq = false;
                            break;
                        case "gia2":
                            if (StartUp.IsReadOnlyByType(getFieldWhere[1], values[4].ToString().Trim()))
                                return true;
                            if (values[5].ToString().Trim() == "90")
                                return true;
                            bool gia2_AllowEmty = false;
                            bool.TryParse(values[6].ToString(), out gia2_AllowEmty);
                            if (gia2_AllowEmty)
                                return true;
                            decimal so_luong1 = 0, gia_nt1 = 0, ty_gia1 = 0;
                            bool tinh2_Gia = false;
                            decimal.TryParse(values[0].ToString(), out so_luong1);
                            decimal.TryParse(values[1].ToString(), out gia_nt1);
                            bool.TryParse(values[2].ToString(), out tinh2_Gia);
                            // The header rate is read only after the type, "90" and allow-empty
                            // exits, so those exits do not need the first row.
                            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia1);
                            // Editable when quantity is non-zero and one of three holds: the price
                            // is zero, the flag at index 2 is true with a non-zero price, or price
                            // times the header rate is zero. Example: quantity 4, price 10 and
                            // rate 0 give false. A quantity of 0 always keeps true.
                            if ((so_luong1 != 0 && gia_nt1 == 0) || ((so_luong1 != 0 && gia_nt1 != 0) && tinh2_Gia) || (so_luong1 != 0 && gia_nt1 * ty_gia1 == 0))
                                kq = false;
                            break;
                        case "tien2":
                            if (StartUp.IsReadOnlyByType(getFieldWhere[1], values[3].ToString().Trim()))
                                return true;
                            decimal tien_nt1 = 0, tien_ = 0;
                            bool bTien_nt = false;
                            decimal.TryParse(values[0].ToString(), out tien_nt1);
                            bool.TryParse(values[1].ToString(), out bTien_nt);
                            // Unlike most cases, the rate is read before the allow-empty flag at
                            // index 4 is checked, so the view needs a row even when that flag then
                            // locks the field.
                            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out tien_);
                            bool tien_nt1_AllowEmty_ = false;
                            bool.TryParse(values[4].ToString(), out tien_nt1_AllowEmty_);
                            if (tien_nt1_AllowEmty_)
                                return true;
                            // A true flag at index 1, or a zero product of the amount at index 0
                            // and the rate, makes the field editable.
                            if (bTien_nt || tien_nt1 * tien_ == 0)
                                kq = false;
                            break;
                        case "gia":
                            if (StartUp.IsReadOnlyByType(getFieldWhere[1], values[6].ToString().Trim()))
                                return true;
                            if (values[7].ToString().Trim() == "90")
                                return true;
                            decimal gia = 0, giaNt_ = 0, tyGia = 0;
                            decimal gia_ = 1;
                            bool bGia = false, gia_AllowEmty = false;
                            decimal.TryParse(values[0].ToString(), out gia);
                            decimal.TryParse(values[1].ToString(), out giaNt_);
                            bool.TryParse(values[2].ToString(), out bGia);
                            bool.TryParse(values[3].ToString(), out gia_AllowEmty);
                            decimal.TryParse(values[4].ToString(), out gia_);
                            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out tyGia);
                            // A zero product of the value at index 1 and the header rate makes the
                            // field editable. Otherwise a value of 1 or 4 at index 4 locks it, and
                            // any other value leaves it editable. Example: 10 times a rate of 2 is
                            // non-zero, so index 4 of "1" gives true and "2" gives false.
                            if (giaNt_ * tyGia == 0)
                                kq = false;
                            else
                            {
                                if (gia_ == 1 || gia_ == 4)
                                    kq = true;
                                else
                                    kq = false;
                            }
                            break;
                        case "tien":
                            if (StartUp.IsReadOnlyByType(getFieldWhere[1], values[5].ToString().Trim()))
                                return true;
                            if (values[6].ToString().Trim() == "90")
                                return true;
                            decimal tien = 0, gia_3 = 1, tien_nt2 = 0;
                            bool bGia1 = false, bTien_nt1 = false;
                            decimal.TryParse(values[0].ToString(), out tien);
                            bool.TryParse(values[1].ToString(), out bGia1);
                            bool.TryParse(values[2].ToString(), out bTien_nt1);
                            decimal.TryParse(values[3].ToString(), out gia_3);
                            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out tien_nt2);
                            // True when the price at index 3 is 1 with a true flag at index 2,
                            // when the price is 0, or when amount times rate is non-zero with a
                            // false flag at index 1; every other case gives false. Example: price
                            // 2, amount 100, rate 1 and flag false give true; the same with the
                            // flag true give false.
                            if ((gia_3 == 1 && bTien_nt1 != false) || gia_3 == 0 || (tien * tien_nt2 != 0 && !bGia1))
                                kq = true;
                            else
                                kq = false;
                            break;
                        case "tk_vt":
                            if (StartUp.IsReadOnlyByType(getFieldWhere[1], values[3].ToString().Trim()))
                                return true;
                            decimal So_luong = 0;
                            // kq is set false first, so a quantity of exactly 1 at index 2 or a
                            // mode of exactly 1 at index 0 leaves the field editable. Any other
                            // pair, such as quantity 3 with mode 0, restores true.
                            kq = false;
                            decimal.TryParse(values[2].ToString(), out So_luong);
                            if (So_luong == 1)
                                break;

                            decimal mode_ = 0;
                            decimal.TryParse(values[0].ToString(), out mode_);
                            if (mode_ == 1)
                                break;

                            kq = true;
                            break;
                        case "tk_tl":
                            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
                                break;
                            if (StartUp.IsReadOnlyByType(getFieldWhere[1], values[2].ToString().Trim()))
                                return true;
                            bool ck05_ = false;
                            // kq is reset to true. A true flag at index 0 together with a trimmed
                            // "0" at index 1 is the only way to make the field editable.
                            kq = true;
                            bool.TryParse(values[0].ToString(), out ck05_);
                            if (ck05_)
                            {
                                if (values[1].ToString().Trim() == "0")
                                    kq = false;
                            }
                            break;
                        case "km_ck":
                            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
                                break;
                            bool promote_ = false;
                            bool.TryParse(values[4].ToString(), out promote_);
                            if (promote_) //value not allow edit if promote_ = true
                                return true;
                            if (StartUp.IsReadOnlyByType(getFieldWhere[1], values[2].ToString().Trim()))
                                return true;
                            if (values[3].ToString().Trim() == "90")
                                return true;
                            bool ckReadOnly_ = false, Closeed07_ = false;
                            bool.TryParse(values[0].ToString(), out ckReadOnly_);
                            bool.TryParse(values[1].ToString(), out Closeed07_);
                            // kq starts as the inverse of the flag at index 0, but a false flag at
                            // index 1 forces it back to true. Example: false, true gives false;
                            // false, false gives true.
                            kq = !ckReadOnly_;
                            if (!Closeed07_)
                                kq = true;
                            break;
                        case "tk_thue_i":
                            bool tk_Thue_i = false, warehouse_visible = false;
                            bool.TryParse(values[5].ToString(), out tk_Thue_i);

                            if (StartUp.IsReadOnlyByType(getFieldWhere[1], values[3].ToString().Trim()))
                                return true;
                            if (values[4].ToString().Trim() == "90")
                                return true;
                            // so_ct starts at 1, but int.TryParse writes 0 on failure, so a blank
                            // index 2 counts as 0.
                            int so_ct = 1;
                            bool is_negative = false;
                            bool.TryParse(values[0].ToString(), out is_negative);
                            int.TryParse(values[2].ToString(), out so_ct);
                            bool.TryParse(values[1].ToString(), out warehouse_visible);
                            // Editable only when the flag at index 0 is true and either the flag
                            // at index 1 is true or index 2 is 0. Example: true, false, "" gives
                            // false; true, false, "3" gives true.
                            if (is_negative && (warehouse_visible || so_ct == 0))
                                kq = false;
                            break;
                        case "tk_km_i":
                            if (StartUp.IsReadOnlyByType(getFieldWhere[1], values[2].ToString().Trim()))
                                return true;
                            if (values[3].ToString().Trim() == "90")
                                return true;
                            string promote_1 = values[0].ToString().Trim();
                            // A blank code is treated as "0".
                            if (promote_1 == "")
                                promote_1 = "0";
                            // Codes 0 to 2 give true and 3 or 4 give false. Any other code matches
                            // no case and leaves kq at its initial true.
                            switch (promote_1)
                            {
                                case "0": 
                                case "1":
                                case "2":
                                    kq = true; 
                                    break;
                                case "3":
                                case "4":
                                    kq = false; 
                                    break;
                            }
                            break;
                        case "tk_gv":
                            if (values[0] == DependencyProperty.UnsetValue || values[3] == DependencyProperty.UnsetValue || values[4] == DependencyProperty.UnsetValue)
                                break;
                            if (StartUp.IsReadOnlyByType(getFieldWhere[1], values[5].ToString().Trim()))
                                return true;
                            bool gv_0 = false;
                            bool.TryParse(values[0].ToString(), out gv_0);
                            string invf_price_ = values[1].ToString().Trim();
                            // Any text other than exactly "1" at index 1 locks the field, and so
                            // does a false flag at index 0. Only after both checks pass does the
                            // code at index 2 choose which account StartUp.IsTkMe examines.
                            if (invf_price_ != "1")
                                return true;
                            if (!gv_0)
                            {
                                kq = true;
                                break;
                            }
                            string tk_ck_Gv = values[3].ToString().Trim();
                            string avp_Gv = values[4].ToString().Trim();
                            string so_ct0_Gv = "0";
                            // An unset or blank index 2 counts as "0".
                            if (values[2] != DependencyProperty.UnsetValue)
                                so_ct0_Gv = values[2].ToString().Trim();
                            if (so_ct0_Gv == "")
                                so_ct0_Gv = "0";
                            // Codes 0, 2 and 4 test the account at index 3; codes 1 and 3 test the
                            // one at index 4. The result is negated, so an account that IsTkMe
                            // accepts becomes editable. Any other code keeps true.
                            switch (so_ct0_Gv)
                            {
                                case "0":
                                    kq = !StartUp.IsTkMe(tk_ck_Gv); // GV = 0 -> tim xem tai khoan nay co thuoc H.Muc khong
                                    break;
                                case "1":
                                    kq = !StartUp.IsTkMe(avp_Gv);
                                    break;
                                case "2":
                                    kq = !StartUp.IsTkMe(tk_ck_Gv);
                                    break;
                                case "3":
                                    kq = !StartUp.IsTkMe(avp_Gv);
                                    break;
                                case "4":
                                    kq = !StartUp.IsTkMe(tk_ck_Gv);
                                    break;
                            }
                            break;
                        case "tk_ck":
                            if (StartUp.IsReadOnlyByType(getFieldWhere[1], values[3].ToString().Trim()))
                                return true;
                            if (values[4].ToString().Trim() == "90")
                                return true;
                            // ma_kh_ starts true, but TryParse writes false on failure. Unparsable
                            // text at index 2 therefore breaks with true, just like an explicit
                            // false; only a true flag makes the field editable.
                            bool ma_kh_ = true;
                            bool.TryParse(values[2].ToString(), out ma_kh_);
                            if (!ma_kh_)
                                break;
                            kq = false;
                            break;
                        case "ma_kh2":
                            decimal is_having_stock_advance_ = 0;
                            decimal.TryParse(values[0].ToString(), out is_having_stock_advance_);
                            // Editable only when index 0 parses to exactly 1; values such as 0, 2
                            // or blank keep true.
                            if (is_having_stock_advance_ != 1)
                                break;
                            kq = false;
                            break;
                        case "ma_kh2_ph":
                        case "tk_thue_co_IsReadOnly":
                            bool vat_tax_ = false;
                            bool.TryParse(values[1].ToString(), out vat_tax_);
                            // Both names share one rule: editable when the flag at index 1 is true
                            // and either index 0 is exactly "1" or a third value exists and is
                            // exactly "0". The Length check lets two-value bindings skip index 2.
                            // Example: "1", true gives false; "0", true with no third value gives
                            // true.
                            if (!(values[0].ToString().Equals("1") || values.Length > 2 && values[2].ToString().Equals("0")) || !vat_tax_)
                                break;
                            kq = false;
                            break;
                        case "tk_thue_no_IsReadOnly":
                            bool IS_4000_status2_ = false;
                            bool.TryParse(values[1].ToString(), out IS_4000_status2_);
                            // Editable when the flag at index 1 is true and the account at index 0
                            // is blank or accepted by StartUp.IsTkMe. A non-blank account it
                            // rejects keeps true.
                            if (!IS_4000_status2_)
                                break;
                            string ma_tk = values[0].ToString().Trim();
                            if (ma_tk != "" && !StartUp.IsTkMe(ma_tk))
                                break;
                            kq = false;
                            break;
                        case "ma_kho_i":
                            if (values[0] == DependencyProperty.UnsetValue)
                                break;
                            if (StartUp.IsReadOnlyByType(getFieldWhere[1], values[2].ToString().Trim()))
                                return true;
                            bool warehouse2_visible_ = false;
                            bool.TryParse(values[0].ToString(), out warehouse2_visible_);
                            // If the flag at index 0 is false the field stays true.
                            if (!warehouse2_visible_)
                                break;
                            string invf_advance2_ = "";
                            if (values[1] != DependencyProperty.UnsetValue)
                                invf_advance2_ = values[1].ToString().Trim();
                            // The result is whether index 1 is exactly "1"; an unset index 1 is
                            // treated as blank and so gives false.
                            kq = invf_advance2_ == "1";
                            break;
                        case "ma_thue_i":
                            if (values[0] == DependencyProperty.UnsetValue)
                                break;
                            bool ma_thue_i_0 = false;
                            bool.TryParse(values[0].ToString(), out ma_thue_i_0);
                            bool t007cs_ = false;
                            bool.TryParse(values[1].ToString(), out t007cs_);
                            // kq is replaced only when the first flag is true, the second is false
                            // and at least three values exist. The result is then whether index 2
                            // is exactly "1".
                            if (ma_thue_i_0 && !t007cs_ && values.Length > 2)
                            {
                                string invf_advance_ = "";
                                if (values[2] != DependencyProperty.UnsetValue)
                                    invf_advance_ = values[2].ToString().Trim();
                                kq = invf_advance_ == "1";
                            }
                            // A "90" at index 4 forces true whatever was decided above, so this
                            // case always needs at least five values.
                            if (values[4].ToString().Trim() == "90")
                                kq = true;
                            break;
                        // Unlike the other cases this one leans to editable: every path but one
                        // ends in false. A true result needs all of these: the flag at index 0
                        // true, index 4 not "90", the flag at index 1 false, "1" or "2" at index
                        // 3, and index 2 other than "1". Example: true, false, "", "2", "" gives
                        // true; the same with "3" at index 3 gives false.
                        case "ma_thue_i_AllowEmty":
                            bool tk_thue_i_ = false;
                            bool.TryParse(values[0].ToString(), out tk_thue_i_);
                            if (!tk_thue_i_)
                            {
                                kq = false;
                                break;
                            }

                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                if (values[4].ToString().Trim() == "90")
                                {
                                    kq = false;
                                    break;
                                }
                                bool warehouse_visible_1 = false;
                                bool.TryParse(values[1].ToString(), out warehouse_visible_1);
                                if (!warehouse_visible_1 && values.Length > 2)
                                {
                                    string invf_advance_1 = "";
                                    if (values[2] != DependencyProperty.UnsetValue)
                                        invf_advance_1 = values[2].ToString().Trim();
                                    string so_ct2 = values[3].ToString().Trim();
                                    if (so_ct2 != "1" && so_ct2 != "2")
                                    {
                                        kq = false;
                                        break;
                                    }
                                    if (invf_advance_1 != "1")
                                    {
                                        kq = true;
                                        break;
                                    }
                                }
                            }
                            kq = false;
                            break;
                        case "ten_vt":
                            if (values[0] == DependencyProperty.UnsetValue)
                                break;
                            bool ten_vt_ALLOW_EMPTY_0 = false;
                            bool.TryParse(values[0].ToString(), out ten_vt_ALLOW_EMPTY_0);
                            // A false flag at index 0 keeps the field locked.
                            if (!ten_vt_ALLOW_EMPTY_0)
                            {
                                kq = true;
                                break;
                            }

                            string match_item_code = values[1].ToString().Trim();
                            string match_mode = values[2].ToString().Trim();
                            // The result comes from StartUp.IsReadOnlyItemName, using the item
                            // code at index 1 and the mode at index 2.
                            kq = StartUp.IsReadOnlyItemName(match_item_code, match_mode);
                            break;
                        case "so_luong":
                            if (values[0] == DependencyProperty.UnsetValue)
                                break;
                            if (StartUp.IsReadOnlyByType(getFieldWhere[1], values[1].ToString().Trim()))
                                return true;
                            // After the type check on index 1, a true flag at index 3 or "90" at
                            // index 2 locks the field. A true flag at index 0 then makes it
                            // editable.
                            bool deny_soluong3_ = false;
                            bool.TryParse(values[3].ToString(), out deny_soluong3_);
                            if (deny_soluong3_)
                                return true;
                            if (values[2].ToString().Trim() == "90")
                                return true;
                            bool so_luong_ALLOW_EMPTY_0 = false;
                            bool.TryParse(values[0].ToString(), out so_luong_ALLOW_EMPTY_0);
                            if (so_luong_ALLOW_EMPTY_0)
                                kq = false;
                            break;
                        case "so_khung":
                        case "so_may":
                            if (values[0] == DependencyProperty.UnsetValue)
                                break;
                            // The two fields share one rule. A true flag at index 1 locks them,
                            // type code "51" at index 2 makes them editable, and any other type
                            // keeps true.
                            bool is_vehicle_item_ = false;
                            bool.TryParse(values[1].ToString(), out is_vehicle_item_);
                            if (is_vehicle_item_)
                                return true;
                            string vehicle_type_ = values[2].ToString().Trim();
                            // ToString runs before the unset check, so an unset index 2 first
                            // yields the sentinel's text and is then replaced by blank, which
                            // never matches the code.
                            if (values[2] == DependencyProperty.UnsetValue)
                                vehicle_type_ = "";
                            if (vehicle_type_ == "51")
                                return false;
                            break; 
                        case "bien_kiem_soat_ptvc":
                            if (values[0] == DependencyProperty.UnsetValue)
                                break;
                            // Follows the same pattern as the vehicle fields, with the flag at
                            // index 1 and type code "52".
                            bool IS_USING_MALL_SYSTEM2_ = false;
                            bool.TryParse(values[1].ToString(), out IS_USING_MALL_SYSTEM2_);
                            if (IS_USING_MALL_SYSTEM2_)
                                return true;
                            string vehicle_type1_ = values[2].ToString().Trim();
                            if (values[2] == DependencyProperty.UnsetValue)
                                vehicle_type1_ = "";
                            if (vehicle_type1_ == "52")
                                return false;
                            break;
                        case "ten_nguoi_gui_hang":
                        case "dc_nguoi_gui_hang":
                        case "mst_nguoi_gui_hang":
                        case "sodd_nguoi_gui_hang":
                            // The four fields share one pattern with type code "53"; an unset
                            // index 0 skips the block and leaves true.
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                bool IS_USING_MALL_SYSTEM3_ = false;
                                bool.TryParse(values[1].ToString(), out IS_USING_MALL_SYSTEM3_);
                                if (IS_USING_MALL_SYSTEM3_)
                                    return true;
                                string vehicle_type2_ = values[2].ToString().Trim();
                                if (values[2] == DependencyProperty.UnsetValue)
                                    vehicle_type2_ = "";
                                if (vehicle_type2_ == "53")
                                    return false;
                            }
                            break;
                    }
                    break;
            }
            // Every case that ended with break returns whatever kq holds at this point.
            return kq;
        }
        /// <summary>
        /// Throws, so this converter can only feed one-way bindings.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    /// <summary>
    /// Returns true when the value's text is empty or only whitespace, since Trim runs before the
    /// emptiness test. The value itself must not be null, because ToString is called on it.
    /// </summary>
    internal class StringEmpty : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty(value.ToString().Trim());
        }

        /// <summary>
        /// Throws; this converter only works in source-to-target bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
