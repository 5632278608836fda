/*
 * WPF value converters for the form's bindings. BindingTextStatus turns a bool into one of two
 * fixed labels. BindingReadonly decides per field whether an editor is read-only. It splits a
 * "group;field" parameter, picks the matching case, and combines the bound values, read by fixed
 * position, with form-wide settings from StartUp and StartUpTrans and the exchange rate in the
 * first row of the transaction's first table. The result starts as true and is cleared to false
 * only where a case's conditions hold. Both ConvertBack methods throw, so the bindings can only
 * run one-way.
 */
using System;
using System.Windows.Data;
using DalnoLio;
using SmVcLib4;
using Infragistics.Windows.DataPresenter;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using SysLib;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows;

namespace INSOCTPN4
{
    internal class BindingTextStatus : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// The value is unboxed straight to bool, so the binding must supply a bool. A null value
        /// throws NullReferenceException and any other type throws InvalidCastException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((bool)value)
                return "Xử lý";
            else
                return "Trạng thái";
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only source-to-target conversion is supported; a TwoWay or OneWayToSource binding
            // using this converter would throw here.
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Multi-binding converter whose parameter is "PH;field" for header fields or "CT;field" for
    /// detail-grid fields. Each field case reads values at fixed indexes, so the MultiBinding's
    /// child bindings must be listed in exactly the order that case expects.
    /// </summary>
    internal class BindingReadonly : System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// The returned bool is the read-only state: true locks the editor and false lets it be
        /// edited.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Default answer: any path that does not explicitly clear this returns true, including
            // an unknown group or an unknown field name.
            bool _return = true;
            // A null IsInEditMode does not block. Only an explicit false locks every field,
            // whatever the parameter is.
            if (FrmINSOCTPN4.IsInEditMode != null && !FrmINSOCTPN4.IsInEditMode.Value)
                return true;
            // For example, "CT;gia_nt" splits into group "CT" and field "gia_nt". Segments after
            // the second are ignored, and a parameter with no ';' returns true.
            var argument = parameter.ToString().Split(';');
            if (argument.Length < 2)
                return true;
            // Only "PH" and "CT" are handled; any other group falls out of the switch and returns
            // the default true.
            switch (argument[0])
            {
                // Header fields. Several cases test a "new" flag parsed with bool.TryParse, which
                // accepts only "True"/"False" text, so "1" or an unresolved value reads as false.
                case "PH":// Cột trên
                    {
                        switch (argument[1])
                        {
                            case "ong_ba":
                                // Only values[0] is tested for UnsetValue. values[1] and values[2]
                                // are parsed regardless, and an unresolved one parses as false.
                                if (values[0] != DependencyProperty.UnsetValue)
                                {
                                    bool isExistPos = false, housePosRow = false, isNew = false;
                                    bool.TryParse(values[0].ToString(), out isExistPos);
                                    bool.TryParse(values[1].ToString(), out housePosRow);
                                    bool.TryParse(values[2].ToString(), out isNew);
                                    // The third value decides only when both flags are true. For
                                    // example, exist=true, new=true and row=false gives false, so
                                    // the field can be edited; any other pair keeps true.
                                    if (isExistPos & isNew)
                                        _return = housePosRow;

                                }
                                break;
                            case "ngay_lct":
                                if (values[0] != DependencyProperty.UnsetValue)
                                {
                                    bool isNew = false;
                                    bool.TryParse(values[0].ToString(), out isNew);
                                    // The date unlocks only for a new record when
                                    // StartUpTrans.M_ngay_lct is exactly the string "1". Any other
                                    // setting leaves it locked even on a new record.
                                    if (isNew && StartUpTrans.M_ngay_lct.Equals("1"))
                                    {
                                        _return = false;
                                    }
                                }
                                break;
                            case "ma_bp":

                                if (values[0] != DependencyProperty.UnsetValue)
                                {
                                    bool isNew = false;
                                    bool.TryParse(values[0].ToString(), out isNew);
                                    // The same rule as the date, driven by StartUp.M_bp_bh
                                    // compared as text against "1".
                                    if (isNew && StartUp.M_bp_bh.ToString().Equals("1"))
                                    {
                                        _return = false;
                                    }
                                }

                                break;
                            case "ma_tc":

                                if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                                {
                                    bool isNew = false;
                                    bool.TryParse(values[0].ToString(), out isNew);
                                    bool isMtc = false;
                                    // The flag arrives as text and is compared to "1" rather than
                                    // parsed, because bool.TryParse would read "1" as false.
                                    if (values[1].ToString().Equals("1"))
                                        isMtc = true;
                                    if (isNew && isMtc)
                                    {
                                        _return = false;
                                    }
                                }
                                break;
                            case "T_thue":
                                // When StartUp.M_MUTI_TAX_HDDT is "1", the header tax total is
                                // locked outright, before the bound values are looked at.
                                if (StartUp.M_MUTI_TAX_HDDT == "1")
                                    return true;
                                if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                                {
                                    bool isNew = false;
                                    bool.TryParse(values[0].ToString(), out isNew);
                                    bool isMtt = false;
                                    if (values[1].ToString().Equals("1"))
                                        isMtt = true;
                                    if (isNew && isMtt)
                                    {
                                        _return = false;
                                    }
                                }

                                break;
                            case "T_thue_nt":
                                // The same global lock as T_thue, followed by the same new-record
                                // and "1" test on the foreign-currency total.
                                if (StartUp.M_MUTI_TAX_HDDT == "1")
                                    return true;
                                if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                                {
                                    bool isNew = false;
                                    bool.TryParse(values[0].ToString(), out isNew);
                                    bool isMtt = false;
                                    if (values[1].ToString().Equals("1"))
                                        isMtt = true;
                                    if (isNew && isMtt)
                                    {
                                        _return = false;
                                    }
                                }
                                break;
                            case "sd_hddt_yn":
                                if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                                {
                                    int houseRow = 0;
                                    // values[0] is only checked for resolution. Any nonzero
                                    // integer in values[1] locks the field, while "0" or
                                    // non-numeric text parses to 0 and unlocks it.
                                    int.TryParse(values[1].ToString(), out houseRow);
                                    _return = !houseRow.Equals(0);
                                }
                                break;
                            case "xu_ly_hddt":
                                // All three values must be resolved, but values[0] is never read.
                                // The field unlocks only when values[2] parses to 1 on a record
                                // that is not new; otherwise the explicit true keeps it locked.
                                if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue && values[2] != DependencyProperty.UnsetValue)
                                {
                                    bool isNewM = false; int xu_ly_hddtM = 0;
                                    bool.TryParse(values[1].ToString(), out isNewM);
                                    int.TryParse(values[2].ToString(), out xu_ly_hddtM);
                                    _return = true;
                                    if (xu_ly_hddtM.Equals(1) && !isNewM)
                                        _return = false;
                                }
                                break;
                        }

                        break;
                    }
                case "CT":
                    // The field name doubles as the key passed to StartUp.IsReadOnlyByType. Many
                    // cases pair that check with a per-row type value and also lock when a row
                    // code equals "90".
                    var ma_ta = argument[1];
                    switch (ma_ta)
                    {
                        case "gia_nt2":
                            // Unlocks when the type check passes, values[3] is not "90", the row
                            // is not new (values[4]) and the price in values[0] is nonzero. For
                            // example, an existing row priced 12.5 gives false, while a new row
                            // stays true.
                            if (!StartUp.IsReadOnlyByType(ma_ta, values[2].ToString().Trim()) && values[3].ToString().Trim() != "90")
                            {
                                bool isNew = false; decimal gia_nt = 0;
                                bool.TryParse(values[4].ToString(), out isNew);
                                decimal.TryParse(values[0].ToString(), out gia_nt);
                                if (!isNew && gia_nt != 0)
                                    _return = false;
                            }
                            break;
                        case "tien_nt2":
                            {
                                // The type check for this case reads values[4], and it returns
                                // immediately when it locks.
                                if (StartUp.IsReadOnlyByType(ma_ta, values[4].ToString().Trim()))
                                    return true;
                                decimal soLuong = 0; decimal gia_nt2M = 0;
                                bool isNew = false;
                                decimal.TryParse(values[0].ToString(), out soLuong);
                                decimal.TryParse(values[1].ToString(), out gia_nt2M);
                                bool.TryParse(values[2].ToString(), out isNew);
                                bool isHd = false;
                                bool.TryParse(values[5].ToString(), out isHd);
                                // Editable when the quantity is zero, quantity times price is
                                // zero, or the row is new, unless values[5] is true. For example,
                                // quantity 3 and price 0 give a product of 0, which unlocks;
                                // quantity 3 and price 10 on an existing row stay locked.
                                if ((soLuong == 0 || soLuong * gia_nt2M == 0 || isNew) && !isHd)
                                    _return = false;
                            }
                            break;
                        case "2DVT":
                        {
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                // values[0] must parse true to go further. Otherwise the case
                                // returns true before the type and "90" checks matter.
                                bool isExist2Dvt = false, isNew = false, isHh = false, isPh = false;
                                bool.TryParse(values[0].ToString(), out isPh);
                                bool.TryParse(values[1].ToString(), out isNew);

                                if (!isPh || StartUp.IsReadOnlyByType(ma_ta, values[2].ToString().Trim()) || values[5].ToString().Trim() == "90" )
                                    return true;
                                var in_tonkho = values[3].ToString().Trim();
                                var ma_kho_i_2dvt = values[4].ToString().Trim();
                                // Only a new row with a non-empty values[4] unlocks; values[3] is
                                // read but does not affect the result.
                                if(isNew && ma_kho_i_2dvt != "")
                                _return = false;
                            }
                        }
                            break;
                        case "ck_nt":
                            {
                                // The same values[4] text feeds both the type check and the "90"
                                // test.
                                if (StartUp.IsReadOnlyByType(ma_ta, values[4].ToString().Trim())) return true;
                                if (values[4].ToString().Trim() == "90")
                                    return true;
                                bool isKm = false;
                                // The field locks when values[6] is true or values[3] is anything
                                // but "0". Only a new row (values[2]) that passes all those checks
                                // becomes editable.
                                bool.TryParse(values[6].ToString(), out isKm);
                                if (isKm)
                                    return true;
                                bool isNew2 = false;
                                bool.TryParse(values[2].ToString(), out isNew2);
                                string in_ck = values[3].ToString().Trim();
                                if (in_ck != "0")
                                    return true;
                                if (isNew2)
                                    _return = false;
                            }
                            break;
                        case "so_hdb":
                        case "ngay_hdb":
                            {
                                // Returns directly instead of using the shared default. It gives
                                // false only when values[0] is true and values[1] is not, and
                                // unparseable text counts as false.
                                bool exit_ck = false;
                                bool.TryParse(values[0].ToString(), out exit_ck);
                                if (!exit_ck)
                                    return true;
                                bool isKm = false;
                                bool.TryParse(values[1].ToString(), out isKm);
                                if (isKm)
                                    return true;

                                return false;
                            }
                        case "ck":
                            {
                                // This case reads positions 0 to 8, so its binding must supply at
                                // least nine values.
                                if (StartUp.IsReadOnlyByType(ma_ta, values[6].ToString().Trim())) return true;
                                if (values[7].ToString().Trim() == "90")
                                    return true;
                                bool in_ck_i = false;
                                bool.TryParse(values[8].ToString(), out in_ck_i);
                                if (in_ck_i)
                                    return true;
                                decimal ck_nt = 0; decimal ty_gia = 0;
                                bool isNewCk = false;
                                decimal.TryParse(values[0].ToString(), out ck_nt);
                                bool.TryParse(values[1].ToString(), out isNewCk);
                                bool isPh2 = false;
                                bool.TryParse(values[4].ToString(), out isPh2);
                                string in_ck_nt = values[5].ToString().Trim();
                                if (in_ck_nt != "0")
                                    return true;
                                // The rate comes from the first row of the default view of the
                                // first table in StartUpTrans.DsTrans. That row must exist when
                                // the converter runs, and a non-numeric rate counts as 0.
                                decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);
                                // Editable only when values[4] is true and either the amount times
                                // the header rate is zero or the row is new. For example, ck_nt 50
                                // with rate 0 gives a product of 0 and unlocks.
                                if (isPh2 && (ck_nt * ty_gia == 0 || isNewCk))
                                    _return = false;
                            }
                            break;
                        case "thue_nt":
                            {
                                var in_thue_nt = values[3].ToString().Trim();
                                var in_thue = values[5].ToString().Trim();
                                // Keeps true when the type check on values[3] locks, when
                                // values[4] is "90", or when values[5] is "1" or "2".
                                if (!StartUp.IsReadOnlyByType(ma_ta, in_thue_nt) && !(values[4].ToString().Trim() == "90" || in_thue == "1" || in_thue == "2"))
                                {
                                    decimal thue_nt = 0;
                                    bool isNew = false;
                                    decimal.TryParse(values[0].ToString(), out thue_nt);
                                    bool.TryParse(values[1].ToString(), out isNew);
                                    bool isKm = false;
                                    bool.TryParse(values[6].ToString(), out isKm);
                                    // Editable when values[6] is false and either the tax in
                                    // values[0] is zero or the row is new.
                                    if (!isKm && (thue_nt == 0 || isNew))
                                        _return = false;

                                }
                                break;
                            }
                        case "thue":
                            {
                                bool isPh = false;
                                var valu = values[6].ToString().Trim();
                                // The same exclusions as thue_nt, but the type input is values[4],
                                // the "90" code is values[5] and the "1"/"2" code is values[6].
                                if (!StartUp.IsReadOnlyByType(ma_ta, values[4].ToString().Trim()) && values[5].ToString().Trim() != "90" && valu != "1" && valu != "2")
                                {
                                    bool.TryParse(values[7].ToString(), out isPh);
                                    decimal thue_nt = 0;
                                    bool isNewT = false;
                                    bool isNewT2 = false;
                                    bool.TryParse(values[2].ToString(), out isNewT);
                                    bool.TryParse(values[1].ToString(), out isNewT2);
                                    decimal.TryParse(values[0].ToString(), out thue_nt);
                                    // The new-row path needs both new flags true. A zero tax alone
                                    // also unlocks, unless values[7] is true.
                                    if (!isPh && (thue_nt == 0 || (isNewT && isNewT2)))
                                        _return = false;
                                }
                            }
                            break;
                        case "gia_nt":

                            if (!StartUp.IsReadOnlyByType(ma_ta, values[4].ToString().Trim()) && values[5].ToString().Trim() != "90")
                            {
                                // The initial 1 does not survive a failed parse: decimal.TryParse
                                // writes 0, so empty text gives pt_tt 0.
                                decimal pt_tt = 1;
                                bool isNewTt = false;
                                bool.TryParse(values[1].ToString(), out isNewTt);
                                decimal.TryParse(values[2].ToString(), out pt_tt);
                                // Editable when the row is not new or pt_tt is outside {1, 4}. For
                                // example, a new row with pt_tt 4 stays locked, while pt_tt 2 or
                                // an empty value (0) unlocks it.
                                if (!isNewTt || (pt_tt != 1 && pt_tt != 4))
                                    _return = false;

                            }

                            break;
                        case "tien_nt":

                            // This case reads up to values[8]; values[6] feeds the type check and
                            // values[7] the "90" test.
                            if (!StartUp.IsReadOnlyByType(ma_ta, values[6].ToString().Trim()) && values[7].ToString().Trim() != "90")
                            {
                                decimal gia_tt = 0; decimal gia_nt = 0; decimal pt_tt = 1;
                                bool isNew = false;
                                bool isAuditlinePb = false;
                                decimal.TryParse(values[0].ToString(), out gia_tt);
                                decimal.TryParse(values[1].ToString(), out gia_nt);
                                bool.TryParse(values[2].ToString(), out isNew);
                                bool.TryParse(values[3].ToString(), out isAuditlinePb);
                                decimal.TryParse(values[4].ToString(), out pt_tt);
                                bool isPh = false;
                                bool.TryParse(values[8].ToString(), out isPh);
                                // Three independent tests can each clear the result, and none can
                                // set it back to true.
                                if (!isAuditlinePb & isNew)
                                    _return = false;
                                // pt_tt 0, or pt_tt 1 with values[3] false and a nonzero gia_tt,
                                // unlocks only when gia_nt is zero. For example, pt_tt 1, gia_tt
                                // 100 and gia_nt 0 give false.
                                if ((pt_tt == 1 && !isAuditlinePb && gia_tt != 0) || pt_tt == 0)
                                    if (gia_nt == 0)
                                        _return = false;
                                // For pt_tt 3, either price being zero unlocks. For example,
                                // gia_tt 100 and gia_nt 0 give false.
                                if (pt_tt == 3 && (gia_tt == 0 || gia_nt == 0))
                                    _return = false;

                            }
                            break;
                        case "gia2":
                            if (!StartUp.IsReadOnlyByType(ma_ta, values[4].ToString().Trim()) && values[5].ToString().Trim() != "90")
                            {
                                decimal gia_nt2 = 0; decimal gia_nt = 0; decimal ty_gia = 0;
                                bool isNew = false;
                                decimal.TryParse(values[0].ToString(), out gia_nt2);
                                decimal.TryParse(values[1].ToString(), out gia_nt);
                                bool.TryParse(values[2].ToString(), out isNew);
                                // Uses the same header-rate lookup as the ck case, which likewise
                                // needs a first row.
                                decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);

                                bool isPh = false;
                                bool.TryParse(values[6].ToString(), out isPh);
                                // Editable when values[6] is false, the price in values[0] is
                                // nonzero, and values[1] is zero, the row is new, or the header
                                // rate is zero.
                                if (!isPh && gia_nt2 != 0 && (gia_nt == 0 || isNew || ty_gia == 0))
                                    _return = false;
                            }
                            break;
                        case "tien2":
                            // This case has no "90" test; only the type check on values[3] gates
                            // it.
                            if (!StartUp.IsReadOnlyByType(ma_ta, values[3].ToString().Trim()))
                            {
                                decimal tien_nt2 = 0, ty_gia = 0;
                                bool isSua_ct = false;
                                bool isPh = false;
                                decimal.TryParse(values[0].ToString(), out tien_nt2);
                                bool.TryParse(values[1].ToString(), out isSua_ct);
                                decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);
                                bool.TryParse(values[4].ToString(), out isPh);
                                // Unless values[4] is true, the field unlocks when values[1] is
                                // true, the amount is zero, or the header rate is zero.
                                if (!isPh)
                                    if (isSua_ct || tien_nt2 == 0 || ty_gia == 0)
                                        _return = false;
                            }
                            break;
                        case "gia":
                            if (!StartUp.IsReadOnlyByType(ma_ta, values[6].ToString().Trim()) && values[7].ToString().Trim() != "90")
                            {
                                decimal gia = 0;
                                decimal gia_tt = 1;
                                decimal ty_gia_gia = 0;
                                decimal ty_gia = 0;
                                bool isNew = false;
                                bool isLock_pb = false;
                                decimal.TryParse(values[0].ToString(), out gia);
                                // An empty values[1] parses to 0 despite the initial 1, which by
                                // itself unlocks the field.
                                decimal.TryParse(values[1].ToString(), out gia_tt);
                                bool.TryParse(values[2].ToString(), out isNew);
                                bool.TryParse(values[3].ToString(), out isLock_pb);
                                decimal.TryParse(values[4].ToString(), out ty_gia_gia);
                                decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);
                                // Editable when values[3] is true, values[1] is zero, the header
                                // rate is zero, or values[4] is neither 1 nor 4. The parsed new
                                // flag plays no part here.
                                if (isLock_pb || gia_tt == 0 || ty_gia == 0 || (ty_gia_gia != 1 && ty_gia_gia != 4))
                                    _return = false;
                            }
                            break;
                        case "tien":
                            // The non-short-circuit & means values[6] is converted to text even
                            // when the type check already locks.
                            if (!StartUp.IsReadOnlyByType(ma_ta, values[5].ToString().Trim()) & values[6].ToString().Trim() != "90")
                            {
                                decimal gia_gia = 0; decimal ty_gia_gia = 1;
                                decimal ty_gia = 0;
                                bool isNew = false; bool isPh = false;
                                decimal.TryParse(values[0].ToString(), out gia_gia);
                                bool.TryParse(values[1].ToString(), out isNew);
                                bool.TryParse(values[2].ToString(), out isPh);
                                decimal.TryParse(values[3].ToString(), out ty_gia_gia);
                                decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);
                                bool isLockPb = false;
                                bool.TryParse(values[7].ToString(), out isLockPb);
                                // First test: a new row with values[2] false unlocks.
                                if (!isPh & isNew)
                                    _return = false;
                                // Second test: when the kind in values[3] is nonzero and is not
                                // kind 1 with values[2] true, a zero values[0], a zero header rate
                                // or a new row unlocks. For example, kind 2 with price 0 gives
                                // false, while kind 1 with values[2] true skips this test.
                                if (ty_gia_gia != 0)
                                    if (ty_gia_gia != 1 || !isPh)
                                        if (gia_gia == 0 || ty_gia == 0 || isNew)
                                            _return = false;
                            }
                            break;
                        case "tk_vt":
                            // Editable only when the type check on values[3] passes, values[2] is
                            // the text "1" and values[0] is not "0"; values[1] is not read.
                            var in_tk_vt = values[3].ToString().Trim();
                            var ma_vt = values[0].ToString().Trim();
                            var isVatTu = values[2].ToString().Trim();
                            if (StartUp.IsReadOnlyByType(ma_ta, in_tk_vt)) return true;
                            if (isVatTu != "1") return true;
                            if (ma_vt == "0") return true;
                            _return = false;
                            break;
                        case "tk_tl":
                            // When either of the first two values is unresolved, the default true
                            // is kept without running the type check.
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                
                                if (StartUp.IsReadOnlyByType(ma_ta, values[2].ToString().Trim())) return true;
                                _return = true;
                                bool isTl = false;
                                bool.TryParse(values[0].ToString(), out isTl);
                                // Editable only when values[0] parses true and values[1] is
                                // exactly "0".
                                if (isTl)
                                    if (values[1].ToString().Trim() == "0")
                                        _return = false;
                            }
                            break;
                        case "km_ck":
                            // After the type, "90" and values[4] locks, only values[0] and
                            // values[1] decide the result.
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                if (StartUp.IsReadOnlyByType(ma_ta, values[2].ToString().Trim())) return true;
                                if (values[3].ToString().Trim() == "90") return true;
                                bool isKmM = false;
                                bool.TryParse(values[4].ToString(), out isKmM);
                                if (isKmM) return true;
                                bool isKhauTru = false;
                                bool isPhanBo = false;
                                bool.TryParse(values[0].ToString(), out isKhauTru);
                                bool.TryParse(values[1].ToString(), out isPhanBo);
                                // When values[1] is false the field stays locked. Otherwise it is
                                // editable exactly when values[0] is false; for example, values[0]
                                // false and values[1] true give false.
                                _return = !isKhauTru;
                                if (!isPhanBo)
                                    _return = true;
                            }
                            break;
                        case "tk_thue_i":
                            // Returns from inside the case rather than at the method's end. Each
                            // lock check returns true as soon as it matches.
                            if (StartUp.IsReadOnlyByType(ma_ta, values[3].ToString().Trim())) return true;
                            if (values[4].ToString().Trim() == "90") return true;
                            var in_thue2 = values[5].ToString().Trim();
                            if (in_thue2 == "1" || in_thue2 == "2") return true;
                            bool isThue = false;
                            bool.TryParse(values[6].ToString(), out isThue);
                            if (isThue) return true;
                            bool isExistPh = false;
                            int isPh3 = 1;
                            // Empty or non-numeric values[2] also gives 0, because TryParse
                            // overwrites the initial 1 on failure.
                            int.TryParse(values[2].ToString(), out isPh3);
                            bool.TryParse(values[1].ToString(), out isExistPh);
                            // Editable when values[1] is true or values[2] parses to 0.
                            if (isExistPh || isPh3 == 0)
                                _return = false;

                            return _return;
                        case "tk_km_i":

                            if (StartUp.IsReadOnlyByType(ma_ta, values[2].ToString().Trim())) return true;
                            string isKm2 = values[0].ToString().Trim();
                            // Empty text is treated as "0". Codes "3" and "4" unlock, "0" to "2"
                            // keep the field locked, and any other code falls through with the
                            // default true.
                            if (isKm2 == "") isKm2 = "0";
                            switch (isKm2)
                            {
                                case "0":
                                case "1":
                                case "2":
                                    _return = true;
                                    break;
                                case "3":
                                case "4":
                                    _return = false;
                                    break;
                            }
                            break;
                        case "tk_gv":
                            // All five bound values must be resolved, and values[1] must be "1",
                            // before the code in values[2] chooses which value to test.
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue
                                && values[2] != DependencyProperty.UnsetValue && values[3] != DependencyProperty.UnsetValue
                                && values[4] != DependencyProperty.UnsetValue)
                            {
                                if (StartUp.IsReadOnlyByType(ma_ta, values[5].ToString().Trim())) return true;
                                var isGv = values[1].ToString().Trim();
                                if (isGv != "1") return true;
                                string tk_vt = values[3].ToString().Trim();
                                string tk_dt = values[4].ToString().Trim();
                                string ma_km = values[2].ToString().Trim();
                                if (ma_km == "") ma_km = "0";
                                // Codes "0", "2" and "4" test values[3], and codes "1" and "3"
                                // test values[4]. The field is editable only when
                                // Sys.Data.Dmtk.IsTkMe returns true for the chosen value; other
                                // codes keep true.
                                switch (ma_km)
                                {
                                    case "0":
                                        _return = !Sys.Data.Dmtk.IsTkMe(tk_vt);
                                        break;
                                    case "1":
                                        _return = !Sys.Data.Dmtk.IsTkMe(tk_dt);
                                        break;
                                    case "2":
                                        _return = !Sys.Data.Dmtk.IsTkMe(tk_vt);
                                        break;
                                    case "3":
                                        _return = !Sys.Data.Dmtk.IsTkMe(tk_dt);
                                        break;
                                    case "4":
                                        _return = !Sys.Data.Dmtk.IsTkMe(tk_vt);
                                        break;
                                }

                            }
                            break;
                        case "tk_ck":
                            // After the type and "90" locks, the field is editable exactly when
                            // values[2] parses true.
                            if (StartUp.IsReadOnlyByType(ma_ta, values[3].ToString().Trim())) return true;
                            if (values[4].ToString().Trim() == "90") return true;
                            bool isCk = false;
                            bool.TryParse(values[2].ToString(), out isCk);
                            if (isCk)
                                _return = false;
                            break;
                        case "ma_kh2":
                            // values[0] is parsed as a decimal, so only a value equal to 1
                            // unlocks. Unparseable text gives 0 and stays locked, and no other
                            // value is read.
                            decimal ghi_no = 0;
                            decimal.TryParse(values[0].ToString(), out ghi_no);
                            if (ghi_no == 1)
                                _return = false;
                            break;
                        case "tk_thue_co_IsReadOnly":
                        case "ma_kh2_ph":
                            // Shared by two parameters. It unlocks when values[1] is true and
                            // either values[0] is "1" or a third value exists and is "0"; the
                            // Length check lets two-value bindings use this case.
                            bool isGcpb = false;
                            bool.TryParse(values[1].ToString(), out isGcpb);
                            if (((values[0].ToString().Equals("1") || (values.Length > 2 && values[2].ToString() == "0")) && isGcpb))
                                _return = false;
                            break;
                        case "tk_thue_no_IsReadOnly":
                            bool isGcpha = false;
                            bool.TryParse(values[1].ToString(), out isGcpha);
                            // When values[1] is true, an empty values[0], or one for which IsTkMe
                            // returns true, unlocks the field.
                            if (isGcpha)
                            {
                                var valueMaKh = values[0].ToString().Trim();
                                if (valueMaKh == "" || DalnoLio.Sys.Data.Dmtk.IsTkMe(valueMaKh))
                                    _return = false;
                            }
                            break;
                        case "ma_kho_i":
                            bool isMk = false;
                            // With values[0] true, the result is whether values[1] is "1". An
                            // unresolved values[1] counts as empty and unlocks.
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                if (StartUp.IsReadOnlyByType(ma_ta, values[2].ToString().Trim())) return true;
                                bool.TryParse(values[0].ToString(), out isMk);
                                if (isMk)
                                {
                                    string inMaSp = "";
                                    if (values[1] != DependencyProperty.UnsetValue)
                                        inMaSp = values[1].ToString().Trim();
                                    _return = inMaSp == "1";
                                }
                            }
                            break;
                        case "ma_thue_i":
                            bool isCol_4 = false, isThueMtt_Ext = false;
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                bool.TryParse(values[0].ToString(), out isCol_4);
                                bool.TryParse(values[1].ToString(), out isThueMtt_Ext);
                                // When values[0] is true, values[1] is false and a third value
                                // exists, the result is whether values[2] is "1". A values[4] of
                                // "90" then forces true, so this case reads values[4] whenever
                                // values[0] is resolved.
                                if (isCol_4 && isThueMtt_Ext == false && values.Length > 2)
                                {
                                    var maThue = "";
                                    if (values[2] != DependencyProperty.UnsetValue)
                                        maThue = values[2].ToString().Trim();
                                    _return = maThue == "1";
                                }
                                if (values[4].ToString().Trim() == "90")
                                    _return = true;
                            }
                            break;
                        case "ma_thue_i_AllowEmty":
                            
                            // Returns its answer directly. It gives true only when values[0] is
                            // true, values[4] is not "90", values[1] is false, more than two
                            // values exist, values[3] is "1" or "2" and values[2] is not "1".
                            // Every other path, including an unresolved values[0], ends in false.
                            bool isCol4 = false;
                            bool.TryParse(values[0].ToString(), out isCol4);
                            if (!isCol4)
                                return false;
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                if (values[4].ToString().Trim() == "90")
                                    return false;
                                bool isThueMtt = false;
                                bool.TryParse(values[1].ToString(), out isThueMtt);
                                if (!isThueMtt && values.Length > 2)
                                {
                                    string maThue = "";
                                    if (values[2] != DependencyProperty.UnsetValue)
                                        maThue = values[2].ToString().Trim();

                                    var maCt = values[3].ToString().Trim();
                                    if (maCt != "1" && maCt != "2")
                                        return false;
                                    if (maThue != "1")
                                        return true;
                                }

                            }
                            return false;
                        case "ten_vt":
                            // When values[0] is true, the answer comes entirely from
                            // StartUp.IsReadOnlyItemName with the trimmed values[1] and values[2];
                            // a false flag returns true.
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                bool isTenVT = false;
                                bool.TryParse(values[0].ToString(), out isTenVT);

                                if (!isTenVT)
                                    return true;

                                var maCt = values[1].ToString().Trim();
                                var maVt = values[2].ToString().Trim();
                                return StartUp.IsReadOnlyItemName(maCt, maVt);
                            }
                            break;
                        case "so_luong":
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                bool isNewM = false;
                                bool.TryParse(values[0].ToString(), out isNewM);
                                // Unlocks only an existing row: values[0] true, the type check
                                // passing, values[2] not "90" and values[3] false.
                                if (!StartUp.IsReadOnlyByType(ma_ta, values[1].ToString().Trim())
                                    && values[2].ToString().Trim() != "90" && isNewM)
                                {
                                    bool isNew = false;
                                    bool.TryParse(values[3].ToString(), out isNew);
                                    if (!isNew)
                                        _return = false;

                                }
                            }
                            break;
                        case "so_khung":
                        case "so_may":
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                bool ct3 = false;
                                // A true values[1] locks the field. Otherwise it is editable only
                                // when values[2] is "51".
                                bool.TryParse(values[1].ToString(), out ct3);

                                if (ct3)
                                    return true;
                                string ma_vv = values[2].ToString().Trim();
                                // The UnsetValue test comes after ToString, so an unresolved value
                                // is swapped for empty text and keeps the field locked.
                                if (values[2] == DependencyProperty.UnsetValue) ma_vv = "";
                                return ma_vv != "51";
                            }
                            break;
                        case "bien_kiem_soat_ptvc":
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                bool ct3 = false;
                                bool.TryParse(values[1].ToString(), out ct3);

                                if (ct3)
                                    return true;
                                string ma_vv = values[2].ToString().Trim();
                                if (values[2] == DependencyProperty.UnsetValue) ma_vv = "";
                                // The same pattern as so_khung, matched against "52".
                                return ma_vv != "52";
                            }
                            break;
                        case "ten_nguoi_gui_hang":
                        case "dc_nguoi_gui_hang":
                        case "mst_nguoi_gui_hang":
                        case "sodd_nguoi_gui_hang":
                            // All four parameters share one rule: the same pattern as so_khung,
                            // matched against "53".
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                bool ct3 = false;
                                bool.TryParse(values[1].ToString(), out ct3);

                                if (ct3)
                                    return true;
                                string ma_vv = values[2].ToString().Trim();
                                if (values[2] == DependencyProperty.UnsetValue) ma_vv = "";
                                return ma_vv != "53";
                            }
                            break;
                    }
                    break;
            }
            // Reached by every case that breaks; it returns true unless that case cleared the
            // result.
            return _return;

        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: the MultiBinding must not push edits back through this converter.
            throw new NotImplementedException();
        }
    }
}
