/*
 * Decides, for each WPF multi-binding that uses it, whether a voucher field gets a true or false
 * result, based on the bound values and the program's transaction settings. BindingReadonly reads
 * a "group;field" parameter, such as "PH;ma_ms" or "CT;so_luong", and picks a rule for that field
 * from it. Each rule starts from true, may clear it from one or more bound values, and may set it
 * back from a later value. StringEmpty is a separate one-way converter that tells whether a bound
 * value's text is blank.
 */
using System;
using System.Windows.Data;


namespace ARCTHDS
{
    /// <summary>
    /// Multi-value converter that returns a bool. Every path starts at true, and any group or field
    /// name that the switches do not list leaves it at true. ConvertBack is not supported.
    /// </summary>
    class BindingReadonly : IMultiValueConverter
    {

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Default result. A rule changes it only when its own conditions hold.
            bool flag = true;

            // When the form reports that it is not in edit mode, every field gets true before the
            // parameter is read. A null IsInEditMode does not take this exit, and the rules below
            // still run.
            if (FrmARCTHDS.IsInEditMode != null && !FrmARCTHDS.IsInEditMode.Value) return true;

            // The parameter must not be null, because ToString is called on it. For example,
            // "CT;gia_nt2" splits into ["CT","gia_nt2"]. Index 0 selects the header (PH) or detail
            // (CT) group, and index 1 selects the field.
            string[] arrParameter = parameter.ToString().Split(';');
            // A parameter without a ';' gives a single element, so no rule can be chosen and the
            // result is true.
            if (arrParameter.Length < 2) return true;

            bool check = false;

            switch (arrParameter[0])
            {
                case "PH":
                    switch (arrParameter[1])
                    {
                        case "ong_ba":
                            if (values[0] != System.Windows.DependencyProperty.UnsetValue)
                            {
                                check = false;
                                // bool.TryParse accepts only "True" or "False", in any case. Any
                                // other text leaves check false, so a value that cannot be parsed
                                // never clears the flag.
                                bool.TryParse(values[0].ToString(), out check);
                                //so sanh voi gia tri cua ong_ba
                                if (check && SmVoucherLib.StartUpTrans.M_ong_ba.Equals("1"))
                                {
                                    // Cleared only when the bound value is true and the global
                                    // M_ong_ba setting is the string "1".
                                    flag = false;
                                }

                                check = false;
                                // This test runs after the clearing test, so a true values[1]
                                // always wins and restores true.
                                bool.TryParse(values[1].ToString(), out check);
                                if (check)
                                    flag = true;
                            }
                            break;

                        case "ma_ms":

                            //ma_ms ma_addr
                            if (values[0] != System.Windows.DependencyProperty.UnsetValue
                                && values[1] != System.Windows.DependencyProperty.UnsetValue)
                            {
                                check = false;
                                int ma_ms = 0;
                                bool.TryParse(values[0].ToString(), out check);
                                // A value that is not a number leaves ma_ms at 0 and so never
                                // matches.
                                int.TryParse(values[1].ToString(), out ma_ms);
                                // For example, values ("True","2") give false, while ("True","1")
                                // or ("False","2") keep true.
                                if (check && ma_ms.Equals(2))
                                {
                                    flag = false;
                                }
                            }
                            break;

                        case "ngay_lct":
                            if (values[0] != System.Windows.DependencyProperty.UnsetValue)
                            {
                                check = false;
                                bool.TryParse(values[0].ToString(), out check);
                                if (check && SmVoucherLib.StartUpTrans.M_ngay_lct.Equals("1"))
                                {
                                    flag = true;
                                }
                            }

                            break;

                        case "sd_hddt_yn":
                            if (values[0] != System.Windows.DependencyProperty.UnsetValue
                               && values[1] != System.Windows.DependencyProperty.UnsetValue)
                            {
                                check = false;
                                int sd_hddt_yn = 0;
                                bool.TryParse(values[0].ToString(), out check);
                                int.TryParse(values[1].ToString(), out sd_hddt_yn);
                                if (check)
                                {
                                    flag = false;
                                    if (!sd_hddt_yn.Equals(0))
                                    {
                                        flag = true;
                                    }
                                }
                                flag = true;
                            }
                            break;

                        case "xu_ly_hddt":
                            if (values[0] != System.Windows.DependencyProperty.UnsetValue
                                && values[1] != System.Windows.DependencyProperty.UnsetValue
                            && values[2] != System.Windows.DependencyProperty.UnsetValue)
                            {
                                check = false;
                                bool chck_Print = false;
                                int status = 0;
                                bool.TryParse(values[0].ToString(), out check);
                                bool.TryParse(values[1].ToString(), out chck_Print);
                                int.TryParse(values[2].ToString(), out status);
                                // Reset to true here so that the single condition on the next line
                                // decides the result alone.
                                flag = true;
                                // False only when all three hold. For example, values[0]=True,
                                // values[1]=False and values[2]=1 give false. Setting values[1] to
                                // True, or values[2] to 0, gives true.
                                if (check && status.Equals(1) && !chck_Print) flag = false;
                            }
                            break;
                    }
                    break;

                case "CT":
                    if (FrmARCTHDS.IsInEditMode != null && FrmARCTHDS.IsInEditMode.Value == false) return true;

                    // Second flag, used by most CT rules. When it is true it restores the result
                    // after check has cleared it.
                    bool check1 = false;
                    switch (arrParameter[1])
                    {
                        case "ten_vt":
                            if (values[0] != System.Windows.DependencyProperty.UnsetValue && values[1] != System.Windows.DependencyProperty.UnsetValue)
                            {
                                check = false;
                                // In ten_vt and dvt, values[0] clears the result and values[1]
                                // restores it. Because the restore test comes second,
                                // ("True","True") gives true and ("True","False") gives false.
                                bool.TryParse(values[0].ToString(), out check);
                                if (check)
                                {
                                    flag = false;
                                }
                                check1 = false;
                                bool.TryParse(values[1].ToString(), out check1);
                                if (check1)
                                    flag = true;
                            }
                            break;

                        case "so_luong":
                            if (values[0] != System.Windows.DependencyProperty.UnsetValue && values[1] != System.Windows.DependencyProperty.UnsetValue)
                            {
                                check = false;
                                bool.TryParse(values[0].ToString(), out check);
                                check1 = false;
                                bool.TryParse(values[1].ToString(), out check1);
                                // Unlike the clear-then-restore pattern, this is one combined
                                // test. For example, ("True","False") gives false, and any other
                                // pair gives true.
                                if (check && !check1) flag = false;
                            }
                            break;

                        case "dvt":
                            if (values[0] != System.Windows.DependencyProperty.UnsetValue && values[1] != System.Windows.DependencyProperty.UnsetValue)
                            {
                                check = false;
                                bool.TryParse(values[0].ToString(), out check);
                                if (check)
                                {
                                    flag = false;
                                }

                                check1 = false;
                                bool.TryParse(values[1].ToString(), out check1);
                                if (check1)
                                    flag = true;
                            }
                            break;

                        case "ma_kh_i":
                        case "ngay_ct0":
                        case "so_ct0":
                        case "so_seri0":
                        case "han_tt":
                            int ck = 0;
                            int.TryParse(values[0].ToString(), out ck);
                            if (ck == 1) flag = true;
                            break;

                        case "gia_nt2":
                            if (values[0] != System.Windows.DependencyProperty.UnsetValue && values[1] != System.Windows.DependencyProperty.UnsetValue
                             && values[2] != System.Windows.DependencyProperty.UnsetValue)
                            {
                                check = false;
                                // values[1] gates the price test. values[0] is parsed as a decimal
                                // using the thread's current culture, not the culture argument.
                                bool.TryParse(values[1].ToString(), out check);
                                if (check)
                                {
                                    decimal gia_nt2p = new decimal(0);
                                    decimal.TryParse(values[0].ToString(), out gia_nt2p);
                                    // Any non-zero price clears the result. For example,
                                    // values[0]="12.5" with values[1]=True gives false, unless
                                    // values[2] is True.
                                    if (gia_nt2p != new decimal(0)) flag = false;
                                }

                                check1 = false;
                                bool.TryParse(values[2].ToString(), out check1);
                                if (check1)
                                    flag = true;
                            }
                            break;

                        case "tien_nt2":
                            if (values[0] != System.Windows.DependencyProperty.UnsetValue && values[1] != System.Windows.DependencyProperty.UnsetValue
                            && values[2] != System.Windows.DependencyProperty.UnsetValue && values[3] != System.Windows.DependencyProperty.UnsetValue
                            && values[4] != System.Windows.DependencyProperty.UnsetValue)
                            {
                                check = false;
                                // values[3] gates the amount rules. values[0] is the amount,
                                // values[1] the quantity and values[2] a flag.
                                bool.TryParse(values[3].ToString(), out check);
                                if (check)
                                {
                                    decimal tien_nt2p = new decimal(0);
                                    decimal so_luongp = new decimal(0);
                                    bool ck_nt = false;
                                    bool.TryParse(values[2].ToString(), out ck_nt);
                                    decimal.TryParse(values[0].ToString(), out tien_nt2p);
                                    decimal.TryParse(values[1].ToString(), out so_luongp);
                                    // Any one condition clears the result. For example, an amount
                                    // of 50 with a quantity of 0 gives a product of 0, so the
                                    // result is false. An amount of 0 clears it directly.
                                    if (tien_nt2p == new decimal(0) || tien_nt2p * so_luongp == new decimal(0) || ck_nt) flag = false;
                                }

                                check1 = false;
                                // values[4] is read last, so a true value there overrides every
                                // clearing condition above.
                                bool.TryParse(values[4].ToString(), out check1);
                                if (check1)
                                    flag = true;
                            }
                            break;

                        case "gia2":
                            if (values[0] != System.Windows.DependencyProperty.UnsetValue && values[1] != System.Windows.DependencyProperty.UnsetValue
                             && values[2] != System.Windows.DependencyProperty.UnsetValue && values[3] != System.Windows.DependencyProperty.UnsetValue)
                            {
                                check = false;
                                bool.TryParse(values[3].ToString(), out check);
                                if (check)
                                {
                                    decimal gia_nt2p = new decimal(0);
                                    decimal gia2p = new decimal(0);
                                    decimal ty_gia = new decimal(0);
                                    bool auto_ck = false;
                                    decimal.TryParse(values[0].ToString(), out gia_nt2p);
                                    decimal.TryParse(values[1].ToString(), out gia2p);
                                    bool.TryParse(values[2].ToString(), out auto_ck);
                                    // The exchange rate comes from the "ty_gia" column of the
                                    // first row in the default view of DsTrans's first table. That
                                    // view must hold at least one row, or the indexer throws.
                                    decimal.TryParse(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);
                                    // For example, gia_nt2p=100, gia2p=0 and ty_gia=23000 give a
                                    // product of 0, so the result is false. Setting gia2p to 5
                                    // keeps it true, unless auto_ck is true.
                                    if (gia_nt2p != new decimal(0) && (gia2p * ty_gia == new decimal(0) || auto_ck)) flag = false;
                                }

                                check1 = false;
                                bool.TryParse(values[5].ToString(), out check1);
                                if (check1)
                                {
                                    flag = true;
                                }
                            }
                            break;

                        case "tien2":
                            if (values[0] != System.Windows.DependencyProperty.UnsetValue && values[1] != System.Windows.DependencyProperty.UnsetValue
                            && values[2] != System.Windows.DependencyProperty.UnsetValue && values[3] != System.Windows.DependencyProperty.UnsetValue)
                            {
                                check = false;
                                // values[2] gates this rule. values[0] is the foreign amount and
                                // values[1] a flag.
                                bool.TryParse(values[2].ToString(), out check);
                                if (check)
                                {
                                    decimal tien_nt2p = new decimal(0);
                                    decimal ty_gia = new decimal(0);
                                    bool ck_nt = false;
                                    decimal.TryParse(values[0].ToString(), out tien_nt2p);
                                    bool.TryParse(values[1].ToString(), out ck_nt);
                                    // Reads the same first-row "ty_gia" as the gia2 rule, with the
                                    // same requirement that the row exists.
                                    decimal.TryParse(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);
                                    // For example, an amount of 0, or an exchange rate that cannot
                                    // be parsed (so it becomes 0), makes the product 0 and gives
                                    // false.
                                    if (ck_nt || tien_nt2p * ty_gia == new decimal(0)) flag = false;
                                }

                                check1 = false;
                                bool.TryParse(values[4].ToString(), out check1);
                                if (check1)
                                {
                                    flag = true;
                                }
                            }
                            break;

                        case "ck_nt":
                            if (values[0] != System.Windows.DependencyProperty.UnsetValue && values[1] != System.Windows.DependencyProperty.UnsetValue
                            && values[2] != System.Windows.DependencyProperty.UnsetValue)
                            {
                                check = false;
                                // values[2] gates the whole rule. Unlike the other rules, the
                                // restore from values[1] also sits inside this gate, so it is only
                                // evaluated when values[2] is true.
                                bool.TryParse(values[2].ToString(), out check);
                                if (check)
                                {
                                    bool tien_nt2yn = false;
                                    bool.TryParse(values[0].ToString(), out tien_nt2yn);
                                    if (tien_nt2yn) flag = false;
                                    check1 = false;
                                    bool.TryParse(values[1].ToString(), out check1);
                                    if (check1) flag = true;
                                }
                            }
                            break;

                        case "ck":
                            if (values[0] != System.Windows.DependencyProperty.UnsetValue && values[1] != System.Windows.DependencyProperty.UnsetValue
                             && values[2] != System.Windows.DependencyProperty.UnsetValue && values[3] != System.Windows.DependencyProperty.UnsetValue
                            && values[4] != System.Windows.DependencyProperty.UnsetValue && values[5] != System.Windows.DependencyProperty.UnsetValue)
                            {
                                check = false;
                                // values[2] gates the clearing step. values[3] and values[5] are
                                // only checked against UnsetValue and are never read.
                                bool.TryParse(values[2].ToString(), out check);
                                if (check)
                                {
                                    bool tien2yn = false;
                                    bool km_yn = false;
                                    bool.TryParse(values[0].ToString(), out tien2yn);
                                    // Either values[0] or values[1] being true clears the result.
                                    // values[4] can still restore it below.
                                    if (tien2yn) flag = false;
                                    bool.TryParse(values[1].ToString(), out km_yn);
                                    if (km_yn) flag = false;
                                }

                                check1 = false;
                                bool.TryParse(values[4].ToString(), out check1);
                                if (check1)
                                {
                                    flag = true;
                                }
                            }
                            break;

                        case "km_ck":
                            if (values[0] != System.Windows.DependencyProperty.UnsetValue)
                            {
                                check = false;
                                bool.TryParse(values[0].ToString(), out check);
                                if (check)
                                {
                                    flag = false;
                                }
                                check1 = false;
                                bool.TryParse(values[1].ToString(), out check1);
                                // Two separate ways to restore: values[1] true, or values[2] not
                                // true. The result stays false only for values[0]=True,
                                // values[1]=False and values[2]=True.
                                if (check1) flag = true;

                                bool check2 = false;
                                bool.TryParse(values[2].ToString(), out check2);
                                if (!check2) flag = true;


                            }
                            break;

                        case "ma_thue_i":
                        case "thue_suati":
                            if (values[0] != System.Windows.DependencyProperty.UnsetValue && values[1] != System.Windows.DependencyProperty.UnsetValue)
                            {
                                check = false;
                                bool.TryParse(values[0].ToString(), out check);
                                if (check) flag = false;

                                // ck is the variable declared in the ma_kh_i section. All sections
                                // of a switch share one scope, so it is reused here and reset
                                // first.
                                ck = 0;
                                int.TryParse(values[2].ToString(), out ck);
                                // A values[2] that parses to 1 or 2 restores true. Any other
                                // number, or text that is not a number, leaves the clearing from
                                // values[0] in place.
                                if (ck == 1 || ck == 2) flag = true;


                                check1 = false;
                                bool.TryParse(values[1].ToString(), out check1);
                                // values[1] is tested last, so it can restore true even when
                                // values[2] does not.
                                if (check1) flag = true;

                            }
                            break;

                        case "thue_nt":
                            check = false;
                            // No UnsetValue check here. An unset value does not parse as a bool,
                            // so it reads as false, and a missing gate value leaves the result
                            // true.
                            bool.TryParse(values[4].ToString(), out check);
                            if (check)
                            {
                                bool thue_ntyn = false;
                                bool.TryParse(values[1].ToString(), out thue_ntyn);
                                // values[1] clears only when values[4] gates it. values[2], tested
                                // next, restores true either way. The thue rule below follows the
                                // same pattern.
                                if (thue_ntyn) flag = false;
                            }

                            check1 = false;
                            bool.TryParse(values[2].ToString(), out check1);
                            if (check1)
                                flag = true;
                            break;

                        case "thue":
                            check = false;
                            bool.TryParse(values[4].ToString(), out check);
                            if (check)
                            {
                                bool thue_yn = false;
                                bool.TryParse(values[1].ToString(), out thue_yn);
                                if (thue_yn) flag = false;
                            }

                            check1 = false;
                            bool.TryParse(values[2].ToString(), out check1);
                            if (check1)
                                flag = true;
                            break;

                        case "tk_thue_i":
                            bool tk_thue_iVien = false;
                            int tk_thue_in = 1;

                            bool.TryParse(values[0].ToString(), out tk_thue_iVien);
                            int.TryParse(values[2].ToString(), out tk_thue_in);

                            if (tk_thue_iVien)
                            {
                                flag = true;
                            }
                            else if (tk_thue_in == 0)
                            {
                                flag = true;
                            }

                            break;

                        case "t_thue_readOnly":
                            if (values[0] != System.Windows.DependencyProperty.UnsetValue && values[1] != System.Windows.DependencyProperty.UnsetValue)
                            {
                                check = false;
                                bool.TryParse(values[1].ToString(), out check);
                                if (check)
                                {
                                    if (values[0].ToString() == "1") flag = true;
                                    else flag = true;
                                }
                                else
                                    flag = true;
                                flag = true;
                            }
                            break;

                        case "t_thue_nt_readOnly":
                            if (values[0] != System.Windows.DependencyProperty.UnsetValue && values[1] != System.Windows.DependencyProperty.UnsetValue)
                            {
                                check = false;
                                bool.TryParse(values[1].ToString(), out check);
                                if (check)
                                {
                                    if (values[0].ToString() == "1") flag = true;
                                    else flag = true;
                                }
                                else
                                    flag = true;
                                flag = true;
                            }
                            break;

                        case "ma_kh2_ph":
                        case "tk_thue_no_IsReadOnly":
                        case "tk_thue_no_AllowEmty":
                            if (values[0] != System.Windows.DependencyProperty.UnsetValue && values[1] != System.Windows.DependencyProperty.UnsetValue)
                            {
                                check = false;
                                bool.TryParse(values[1].ToString(), out check);
                                if (check)
                                {
                                    if (values[0].ToString() == "1" || (values.Length > 2 && values[2].ToString() == "0")) flag = true;
                                }
                            }

                            break;
                    }
                    break;
            }
            return flag;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Throws NotSupportedException, so any binding that uses this converter can only pass
            // values from source to target.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Single-value converter that returns true when the value's text, after trimming, is empty.
    /// For example, "   " gives true.
    /// </summary>
    class StringEmpty : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // value must not be null, because ToString is called on it directly.
            return string.IsNullOrEmpty(value.ToString().Trim());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Throws NotSupportedException, so target-to-source updates are not possible.
            throw new NotSupportedException();
        }

        #endregion
    }
}
