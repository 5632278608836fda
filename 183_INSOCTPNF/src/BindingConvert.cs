/*
 * Holds the one-way WPF converters for the voucher form. BindingTextStatus maps a bool to one of
 * two fixed labels, and StringEmpty reports blank text. BindingReadonly decides whether each
 * field's editor is read-only. It uses a "section;field" converter parameter, the form's static
 * edit mode, the bound values, and static settings held in StartUp and StartUpTrans. None of the
 * converters convert back; each ConvertBack throws NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Data;
using DalnoLio;
using static DalnoLio.Sys.Data;
using ZalsaNex;
using LorlaNor;
using SmVcLib4;

namespace INSOCTPNF
{
    /// <summary>
    /// The value must be a boxed bool, because the direct cast throws on anything else; true yields
    /// the first label and false the second.
    /// </summary>
    internal class BindingTextStatus : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((bool)value)
                return "Xử lý";
            return "Trạng thái";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }

    /// <summary>
    /// Returns true for read-only. ReadOnly starts as true, and most branches only clear it when
    /// their conditions hold, so any unknown section, unknown field or unbound value leaves the
    /// editor read-only. The meaning of each position in values differs from field to field, so it
    /// must match the order of the MultiBinding that supplies it.
    /// </summary>
    internal class BindingReadonly : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool ReadOnly = true;
            // Outside edit mode every field is locked; a null IsInEditMode skips this check and
            // lets the field rules decide.
            if (FrmINSOCTPNF.IsInEditMode != null && FrmINSOCTPNF.IsInEditMode.Value == false) return true;

            // The parameter is split on ';' into a section ("PH" or "CT") and a field name, e.g.
            // "CT;gia2" gives section "CT" and field "gia2"; fewer than two parts means read-only.
            string[] obj = parameter.ToString().Split(';');
            if (obj.Length < 2) return true;

            switch (obj[0])
            {
                // PH fields: UnsetValue means the binding has no value yet, so the field keeps the
                // default read-only; bool.TryParse yields false for any text that is not a bool.
                case "PH":
                    switch (obj[1])
                    {
                        // Editable only when values[0] parses as true and the
                        // StartUpTrans.M_ong_ba setting is exactly "1".
                        case "ong_ba":
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                bool on_off = false;
                                bool.TryParse(values[0].ToString(), out on_off);
                                if (on_off && StartUpTrans.M_ong_ba.Equals("1"))
                                {
                                    ReadOnly = false;
                                }
                            }
                            break;
                        // Same rule as ong_ba, but gated by StartUpTrans.M_ngay_lct.
                        case "ngay_lct":
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                bool on_off = false;
                                bool.TryParse(values[0].ToString(), out on_off);
                                if (on_off && StartUpTrans.M_ngay_lct.Equals("1"))
                                {
                                    ReadOnly = false;
                                }
                            }
                            break;
                        // Same rule, gated by the string form of StartUp.M_bp_bh being "1".
                        case "ma_bp":
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                bool on_off = false;
                                bool.TryParse(values[0].ToString(), out on_off);
                                if (on_off && StartUp.M_bp_bh.ToString().Equals("1"))
                                {
                                    ReadOnly = false;
                                }
                            }
                            break;
                        // Both values must be bound. values[1] must print exactly as "1": a bool
                        // true prints as "True" and "1.0" is not "1", so both stay read-only.
                        case "ma_tc":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                bool on_off = false;
                                bool.TryParse(values[0].ToString(), out on_off);

                                bool on_off1 = false;
                                if (values[1].ToString().Equals("1")) on_off1 = true;

                              

                                if (on_off && on_off1)
                                {
                                    ReadOnly = false;
                                }
                            }
                            break;
                        // When StartUp.M_MUTI_TAX_HDDT is "1" both totals are locked before any
                        // value is read; otherwise the same two-flag rule as ma_tc applies.
                        case "T_thue":
                        case "T_thue_nt":
                            if (StartUp.M_MUTI_TAX_HDDT == "1") return true;
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                bool on_off = false;
                                bool.TryParse(values[0].ToString(), out on_off);

                                bool on_off1 = false;
                                if (values[1].ToString().Equals("1")) on_off1 = true;
                                if (on_off && on_off1)
                                {
                                    ReadOnly = false;
                                }
                            }
                            break;
                    }
                    break;
                // CT fields: most cases first ask StartUp.IsReadOnlyByType with the field name and
                // a code taken from one slot. Many also lock the field when another slot trims to
                // "90". Which slot holds what differs per case.
                case "CT":
                    string p2 = obj[1];
                    switch (p2)
                    {
                        // Slots: 0 quantity, 1 flag, 2 rate, 4 ck_nt flag, 5 tk_ck, 6 type code, 7
                        // the "90" check. A tk_ck other than "0" locks the field. Editable when
                        // the rate is nonzero, the ck_nt flag is true, and either the flag in slot
                        // 1 is true or quantity times ty_gia is zero. ty_gia comes from the first
                        // row of the default view of DsTrans table 0. Example: rate 5, ck_nt true,
                        // quantity 10, ty_gia 0 gives 10*0 = 0, so the field is editable.
                        case "ck":
                            if (StartUp.IsReadOnlyByType(p2, values[6].ToString().Trim()))
                                return true;
                            if (values[7].ToString().Trim() == "90")
                                return true;
                            decimal soluong = 0;
                            decimal tyGia_ck = 0;
                            bool km_ck = false;
                            decimal tl_ck = 0;

                            decimal.TryParse(values[0].ToString(), out soluong);
                            bool.TryParse(values[1].ToString(), out km_ck);
                            decimal.TryParse(values[2].ToString(), out tl_ck);

                            bool ck_nt = false;
                            bool.TryParse(values[4].ToString(), out ck_nt);
                            string tk_ck = values[5].ToString().Trim();
                            if (tk_ck != "0")
                                return true;
                            decimal.TryParse(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out tyGia_ck);
                            if (tl_ck != 0 && ck_nt && (soluong * tyGia_ck == 0 || km_ck))
                                ReadOnly = false;
                            break;
                        // Slot 4 feeds both the type check and the "90" check; slot 3 must be "0".
                        // The field is editable only when quantity in slot 0 is nonzero and the
                        // flag in slot 2 is true.
                        case "ck_nt":
                            if (StartUp.IsReadOnlyByType(p2, values[4].ToString().Trim()))
                                return true;
                            if (values[4].ToString().Trim() == "90")
                                return true;
                            decimal soluong6 = 0;
                            bool km_ck6 = false;

                            decimal.TryParse(values[0].ToString(), out soluong6);
                            bool.TryParse(values[2].ToString(), out km_ck6);
                            string tk_ck6 = values[3].ToString().Trim();
                            if (tk_ck6 != "0")
                                return true;
                            if (soluong6 != 0 && km_ck6)
                                ReadOnly = false;
                            break;
                        // Editable only when slot 2 is true and either the tax amount in slot 0 is
                        // zero or slot 1 is true. Example: slot 2 true, amount 12 and slot 1 false
                        // gives read-only; amount 0 gives editable.
                        case "thue_nt":
                            if (StartUp.IsReadOnlyByType(p2, values[3].ToString().Trim()))
                                return true;
                            if (values[4].ToString().Trim() == "90")
                                return true;
                            decimal tien_thue_nt = 0;
                            bool km_thue_nt = false;
                            bool on_thue_nt = false;

                            bool.TryParse(values[1].ToString(), out km_thue_nt);
                            bool.TryParse(values[2].ToString(), out on_thue_nt);
                            decimal.TryParse(values[0].ToString(), out tien_thue_nt);
                            if (on_thue_nt)
                            {
                                if (tien_thue_nt == 0 || km_thue_nt) ReadOnly = false;
                            }
                            break;
                        // Same rule as thue_nt, with the type code in slot 4 and the "90" check on
                        // slot 5.
                        case "thue":
                            if (StartUp.IsReadOnlyByType(p2, values[4].ToString().Trim()))
                                return true;
                            if (values[5].ToString().Trim() == "90")
                                return true;
                            decimal tien_thue = 0;
                            bool km_thue = false;
                            bool on_thue = false;

                            bool.TryParse(values[1].ToString(), out km_thue);
                            bool.TryParse(values[2].ToString(), out on_thue);
                            decimal.TryParse(values[0].ToString(), out tien_thue);
                            if (on_thue)
                            {
                                if (tien_thue == 0 || (km_thue && on_thue)) ReadOnly = false;
                            }
                            break;
                        // Every branch needs a nonzero quantity. The field is then editable when
                        // the price is zero, or the flag is true, or price times ty_gia is zero.
                        // Example: quantity 3, price 100, flag false and ty_gia 0 gives 100*0 = 0,
                        // so the field is editable.
                        case "gia2":
                            if (StartUp.IsReadOnlyByType(p2, values[4].ToString().Trim()))
                                return true;
                            if (values[5].ToString().Trim() == "90")
                                return true;
                            decimal soluong2 = 0;
                            decimal gia2 = 0;
                            bool km_gia = false;
                            decimal tyGia = 0;

                            decimal.TryParse(values[0].ToString(), out soluong2);
                            decimal.TryParse(values[1].ToString(), out gia2);
                            bool.TryParse(values[2].ToString(), out km_gia);
                            decimal.TryParse(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out tyGia);
                            if ((soluong2 != 0 && gia2 == 0) || (soluong2 != 0 && gia2 != 0 && km_gia == true) || (soluong2 != 0 && gia2 * tyGia == 0))
                                ReadOnly = false;
                            break;
                        // Editable when slot 0 parses to a nonzero number; text that does not
                        // parse counts as 0 and stays read-only.
                        case "gia_nt2":
                            if (StartUp.IsReadOnlyByType(p2, values[2].ToString().Trim()))
                                return true;
                            if (values[3].ToString().Trim() == "90")
                                return true;

                            decimal value13 = 0;
                            decimal.TryParse(values[0].ToString(), out value13);
                            if (value13 != 0) ReadOnly = false;
                            break;
                        // There is no "90" check here. The field is editable when the flag in slot
                        // 1 is true or quantity times ty_gia is zero, so a zero quantity always
                        // unlocks it.
                        case "tien2":
                            if (StartUp.IsReadOnlyByType(p2, values[3].ToString().Trim()))
                                return true;
                            decimal soluong7 = 0;
                            decimal tyGia7 = 0;
                            bool km_ft = false;

                            decimal.TryParse(values[0].ToString(), out soluong7);
                            bool.TryParse(values[1].ToString(), out km_ft);
                            decimal.TryParse(SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out tyGia7);
                            if (km_ft || (soluong7 * tyGia7 == 0)) ReadOnly = false;
                            break;
                        // Editable when the quantity is zero, when quantity times the price in
                        // slot 1 is zero, or when the flag in slot 2 is true.
                        case "tien_nt2":
                            if (StartUp.IsReadOnlyByType(p2, values[4].ToString().Trim()))
                                return true;
                            decimal sl = 0;
                            decimal gia_nt_2 = 0;
                            bool km_ft2 = false;

                            decimal.TryParse(values[0].ToString(), out sl);
                            decimal.TryParse(values[1].ToString(), out gia_nt_2);
                            bool.TryParse(values[2].ToString(), out km_ft2);
                            if (sl == 0 || sl * gia_nt_2 == 0 || km_ft2)
                                ReadOnly = false;
                            break;
                        // The field is locked when slot 0 is not true, or when the type check or
                        // the "90" check hits. It returns false, meaning editable, only when slot
                        // 1 is true and the unit in slot 4 is non-blank. Every other path keeps
                        // the default read-only.
                        case "2DVT":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                bool on_dvt = false;
                                bool.TryParse(values[0].ToString(), out on_dvt);

                                bool km_dvt = false;
                                bool.TryParse(values[1].ToString(), out km_dvt);

                                if (!on_dvt || StartUp.IsReadOnlyByType(p2, values[2].ToString().Trim()))
                                    return true;
                                if (values[5].ToString().Trim() == "90")
                                    return true;
                                string dvt = values[4].ToString().Trim();
                                if (km_dvt && dvt != "")
                                    return false;
                            }
                            break;
                        // Starts editable. If slot 2 is not 1, slot 0 decides instead. Examples:
                        // slot 2 = 1 gives editable; slot 2 = 0 with slot 0 = 1 gives editable;
                        // slot 2 = 0 with slot 0 = 0 gives read-only.
                        case "tk_vt":
                            if (StartUp.IsReadOnlyByType(p2, values[3].ToString().Trim()))
                                return true;
                            decimal soluong4 = 0;
                            ReadOnly = false;

                            decimal.TryParse(values[2].ToString(), out soluong4);
                            if (soluong4 != 1)
                            {
                                decimal value11 = 0;
                                decimal.TryParse(values[0].ToString(), out value11);
                                if (value11 != 1) ReadOnly = true;
                                else ReadOnly = false;
                            }
                            break;
                        // Editable only when slot 0 is true and slot 1 trims to "0".
                        case "tk_tl":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                if (StartUp.IsReadOnlyByType(p2, values[2].ToString().Trim()))
                                    return true;
                                bool result = false;
                                ReadOnly = true;
                                bool.TryParse(values[0].ToString(), out result);
                                if (result)
                                    if (values[1].ToString().Trim() == "0")
                                        ReadOnly = false;
                            }
                            break;
                        // Read-only is the inverse of slot 0, and a slot 1 that is not true forces
                        // read-only regardless.
                        case "km_ck":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                if (StartUp.IsReadOnlyByType(p2, values[2].ToString().Trim()))
                                    return true;
                                if (values[3].ToString().Trim() == "90")
                                    return true;
                                bool on_off = false;
                                bool.TryParse(values[0].ToString(), out on_off);

                                bool on_off1 = false;
                                bool.TryParse(values[1].ToString(), out on_off1);

                                ReadOnly = !on_off;

                                if (!on_off1) ReadOnly = true;
                            }
                            break;
                        // TL starts at 1, but int.TryParse sets it to 0 when slot 2 is blank or
                        // not an integer. With slot 0 true, such a value unlocks the field just as
                        // a real 0 or a true slot 1 does.
                        case "tk_thue_i":
                            if (StartUp.IsReadOnlyByType(p2, values[3].ToString().Trim()))
                                return true;
                            if (values[4].ToString().Trim() == "90")
                                return true;
                            bool on_off2 = false;
                            int TL = 1;
                            bool YNthue = false;

                            bool.TryParse(values[0].ToString(), out YNthue);
                            int.TryParse(values[2].ToString(), out TL);
                            bool.TryParse(values[1].ToString(), out on_off2);
                            if (YNthue)
                            {
                                if (on_off2 || TL == 0) ReadOnly = false;
                            }

                            break;
                        // A blank code in slot 0 is treated as "0". Codes 0 to 2 lock the field,
                        // codes 3 and 4 unlock it, and any other code keeps the default read-only.
                        case "tk_km_i":
                            if (StartUp.IsReadOnlyByType(p2, values[2].ToString().Trim()))
                                return true;
                            string value = values[0].ToString().Trim();
                            if (value == "") value = "0";
                            switch (value)
                            {
                                case "0":
                                case "1":
                                case "2":
                                    ReadOnly = true;
                                    break;
                                case "3":
                                case "4":
                                    ReadOnly =
                                        false;
                                    break;
                            }
                            break;
                        case "tk_gv":
                            // All five slots must be bound. The field is locked unless slot 0 is
                            // true and slot 1 is "1". A blank code in slot 2 is treated as "0".
                            // Codes 0, 2 and 4 test the account in slot 3, and codes 1 and 3 test
                            // the account in slot 4. The field is editable when Dmtk.IsTkMe
                            // accepts that account, and any other code stays read-only.
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue && values[2] != DependencyProperty.UnsetValue && values[3] != DependencyProperty.UnsetValue && values[4] != DependencyProperty.UnsetValue)
                            {
                                if (StartUp.IsReadOnlyByType(p2, values[5].ToString().Trim()))
                                    return true;
                                bool On_Off = false;
                                bool.TryParse(values[0].ToString(), out On_Off);
                                string TK_GV = values[1].ToString().Trim();
                                if (!(On_Off && TK_GV == "1"))
                                    ReadOnly = true;
                                else
                                {
                                    string TK_GV1 = values[3].ToString().Trim();
                                    string TK_GV2 = values[4].ToString().Trim();
                                    string TK_VT = values[2].ToString().Trim();
                                    if (TK_VT == "") TK_VT = "0";
                                    switch (TK_VT)
                                    {
                                        case "0":
                                            ReadOnly = !Dmtk.IsTkMe(TK_GV1);
                                            break;
                                        case "1":
                                            ReadOnly = !Dmtk.IsTkMe(TK_GV2);
                                            break;
                                        case "2":
                                            ReadOnly = !Dmtk.IsTkMe(TK_GV1);
                                            break;
                                        case "3":
                                            ReadOnly = !Dmtk.IsTkMe(TK_GV2);
                                            break;
                                        case "4":
                                            ReadOnly = !Dmtk.IsTkMe(TK_GV1);
                                            break;
                                    }
                                }
                            }
                            break;
                        // Editable when the quantity in slot 0 is nonzero and the flag in slot 2
                        // is true.
                        case "tk_ck":
                            if (StartUp.IsReadOnlyByType(p2, values[3].ToString().Trim()))
                                return true;
                            if (values[4].ToString().Trim() == "90")
                                return true;
                            decimal soluong5 = 0;
                            bool km_ck5 = false;

                            decimal.TryParse(values[0].ToString(), out soluong5);
                            bool.TryParse(values[2].ToString(), out km_ck5);
                            if (soluong5 != 0 && km_ck5) ReadOnly = false;
                            break;
                        // This case has no type check; the field is editable only when slot 0
                        // parses to exactly 1.
                        case "ma_kh2":
                            decimal mode = 0;
                            decimal.TryParse(values[0].ToString(), out mode);
                            if (mode == 1) ReadOnly = false;
                            break;
                        // Editable when slot 1 is true and either slot 0 is "1" or a third bound
                        // value equals "0". The Length test lets two-value bindings use this case.
                        case "ma_kh2_ph":
                        case "tk_thue_co_IsReadOnly":
                            bool on_off3 = false;
                            bool.TryParse(values[1].ToString(), out on_off3);
                            if ((values[0].ToString().Equals("1") || (values.Length > 2 && values[2].ToString() == "0")) && on_off3)
                            {
                                ReadOnly = false;
                            }
                            break;
                        // Editable when slot 1 is true and the account in slot 0 is blank or
                        // accepted by Dmtk.IsTkMe.
                        case "tk_thue_no_IsReadOnly":
                            bool on4 = false;
                            bool.TryParse(values[1].ToString(), out on4);

                            if (on4)
                            {
                                string TK4 = values[0].ToString().Trim();
                                if (TK4 == "" || Dmtk.IsTkMe(TK4)) ReadOnly = false;
                            }
                            break;
                        // When slot 0 is true, the field is read-only exactly when slot 1 is "1";
                        // an unbound slot 1 counts as blank, so the field is editable. When slot 0
                        // is false, the default read-only holds.
                        case "ma_kho_i":
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                if (StartUp.IsReadOnlyByType(p2, values[2].ToString().Trim()))
                                    return true;
                                bool on_off = false;
                                bool.TryParse(values[0].ToString(), out on_off);
                                if (on_off)
                                {
                                    string i_TK_KHO = "";
                                    if (values[1] != DependencyProperty.UnsetValue)
                                        i_TK_KHO =
                                            values[1].ToString().Trim();
                                    ReadOnly = i_TK_KHO == "1";
                                }
                            }
                            break;
                        // Same rule as ma_kho_i, adding the "90" check on slot 3.
                        case "ma_thue_i":
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                if (StartUp.IsReadOnlyByType(p2, values[2].ToString().Trim()))
                                    return true;
                                if (values[3].ToString().Trim() == "90")
                                    return true;
                                bool on_off = false;
                                bool.TryParse(values[0].ToString(), out on_off);
                                if (on_off)
                                {
                                    string i_TK_KHO = "";
                                    if (values[1] != DependencyProperty.UnsetValue)
                                        i_TK_KHO =
                                            values[1].ToString().Trim();
                                    ReadOnly = i_TK_KHO == "1";
                                }
                            }
                            break;
                        // A false slot 0 locks the name; otherwise StartUp.IsReadOnlyItemName
                        // decides from the old and new item codes alone.
                        case "ten_vt":
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                bool Is_TH_BH = false;
                                bool.TryParse(values[0].ToString(), out Is_TH_BH);
                                if (!Is_TH_BH)
                                    return true;
                                string ma_vt_OLD = values[1].ToString().Trim();
                                string ma_vt_NEW = values[2].ToString().Trim();
                                return StartUp.IsReadOnlyItemName(ma_vt_OLD, ma_vt_NEW);
                            }
                            break;
                        // After the type and "90" checks, the quantity is editable exactly when
                        // slot 0 is true.
                        case "so_luong":
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                if (StartUp.IsReadOnlyByType(p2, values[1].ToString().Trim()))
                                    return true;
                                if (values[2].ToString().Trim() == "90")
                                    return true;
                                bool km_sl = false;
                                bool.TryParse(values[0].ToString(), out km_sl);
                                return !km_sl;
                            }
                            break;
                    }
                    break;
            }
            // Reached by every case that did not return early, carrying the value its rules set.
            return ReadOnly;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// The text is trimmed first, so whitespace-only input also counts as empty.
    /// </summary>
    internal class StringEmpty : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.IsNullOrEmpty(value.ToString().Trim());
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
