/*
 * Converts bound values into visibility text, read-only flags, an empty-text flag and a shifted
 * row index for WPF bindings. Several converters ignore their bound input and read shared state
 * instead: the first row of the first table in StartUpTrans.DsTrans, the M_MA_NT0 option from
 * StartupBase.SysObj, flags on StartUpTrans and StartUp, and FrmArcthd1.IsInEditMode.
 * BindingReadonly does most of the work. Its converter parameter names a group and a field, and
 * for that field it reads the bound values in a fixed, field-specific order and returns true or
 * false. Shared state is read only when a conversion runs, so a changed flag shows only after the
 * binding re-evaluates. Most ConvertBack methods throw, so these converters fit one-way bindings
 * only.
 */
using System;

namespace ARCTHD8
{
    using System.Windows;
    using JalroTra;
    using SmVoucherLib;
    using System.Windows.Data;
    using System.Globalization;

    /// <summary>
    /// Ignores the bound value entirely, so the result depends only on the current first
    /// transaction row and the M_MA_NT0 option at the moment the binding is evaluated.
    /// </summary>
    public class MaNt0Converter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Compares the text of the ma_nt column in row 0 of the first table's DefaultView with
            // the text of option M_MA_NT0, returning "Visible" when they match and "Hidden"
            // otherwise. The view must hold at least one row, or indexing row 0 throws.
            return StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString() == StartupBase.SysObj.GetOption("M_MA_NT0").ToString() ? "Visible" : "Hidden";
        }
        /// <summary>
        /// Throws, so a TwoWay or OneWayToSource binding using this converter fails as soon as the
        /// target pushes a value back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Mirror of MaNt0Converter using the same comparison with the outputs swapped, so two elements
    /// bound through the pair never show at the same time.
    /// </summary>
    public class NotMaNt0Converter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns "Hidden" when ma_nt in the first row equals option M_MA_NT0 and "Visible"
            // otherwise; it has the same one-row precondition as MaNt0Converter.
            return StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString() == StartupBase.SysObj.GetOption("M_MA_NT0").ToString() ? "Hidden" : "Visible";
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Single-value read-only flag for header fields, chosen by the converter parameter, which must
    /// be non-null because its text is switched on.
    /// </summary>
    public class IsReadOnlyPh : IValueConverter
    {
        /// <summary>
        /// Returns false only when the bound value parses as boolean true and the flag for the
        /// named field is "1"; any other parameter text, or a value that does not parse, gives
        /// true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool bSdHdDt = false;
            // bool.TryParse accepts only "True"/"False" in any letter case, so a bound "1" fails
            // to parse and leaves bSdHdDt false. A null value throws on ToString.
            bool.TryParse(value.ToString(), out bSdHdDt);
            // Example: value "True", parameter "ong_ba" and StartUpTrans.M_ong_ba "1" returns
            // false; with M_ong_ba "0" the break falls through to true.
            switch(parameter.ToString())
            {
                case "ong_ba":
                    if(bSdHdDt)
                    {
                        if (StartUpTrans.M_ong_ba.Equals("1"))
                            return false;
                    }
                    break;
                // This branch reads StartUp.M_Ngay_lct, while the ong_ba branch reads a flag on
                // StartUpTrans.
                case "ngay_lct":
                    if(bSdHdDt)
                    {
                        if (StartUp.M_Ngay_lct.Equals("1"))
                            return false;
                    }
                    break;
            }
            // Reached by every unmatched parameter and by every branch whose conditions fail, so
            // true is the default.
            return true;
        }
        /// <summary>
        /// Returns null rather than throwing, so a two-way binding using this converter writes null
        /// back to its source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Multi-binding read-only flag. The parameter has the form "GROUP;field", for example
    /// "PH;ong_ba" or "CT;gia2", and each field case reads values[] by its own fixed position. The
    /// MultiBinding must therefore supply its bindings in the order that case expects.
    /// </summary>
    class BindingReadonly : System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// Starts from true and returns true unless the form is in edit mode and the named case
        /// lowers the flag. Cases either set bValue and break, so the value reaches the final
        /// return, or return directly, which skips any later checks.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            //0;ngay_ct

            bool bValue = true;
            // The parameter is cast straight to string, so a null or non-string parameter throws
            // here; any parts after the second are ignored.
            string[] strParameter = ((string)parameter).Split(';');

            // A parameter without a semicolon, such as "PH", yields true without reading any bound
            // value.
            if (strParameter.Length < 2) return true;

            // When IsInEditMode is null or false, every field in both groups stays true regardless
            // of the bound values.
            if (FrmArcthd1.IsInEditMode != null)
                if (FrmArcthd1.IsInEditMode.Value)
                {
                    // Only the group names "PH" and "CT" are handled; any other group name falls
                    // through and returns true.
                    switch (strParameter[0])
                    {
                        case "PH":

                            switch (strParameter[1])
                            {
                                // Needs values[0] and values[1] set but also reads values[2].
                                // values[0] and values[2] both true give false, but a true
                                // values[1] then overrides the result back to true because it is
                                // checked last.
                                case "ong_ba":
                                    if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                                    {
                                        //1
                                        bool bSdHdDt = false;
                                        // Example: values[0] "True", values[2] "True", values[1]
                                        // "False" gives false; change values[1] to "True" and the
                                        // result is true.
                                        bool.TryParse(values[0].ToString(), out bSdHdDt);

                                        bool bOng = false;
                                        bool.TryParse(values[2].ToString(), out bOng);
                                        if ((bSdHdDt && bOng))
                                        {
                                            bValue = false;
                                        }

                                        // This check runs after the false assignment on purpose,
                                        // so a true values[1] always wins over the
                                        // values[0]/values[2] test.
                                        bool isCheckGuiMail = false;
                                        bool.TryParse(values[1].ToString(), out isCheckGuiMail);
                                        if (isCheckGuiMail)
                                        {
                                            bValue = true;
                                        }

                                    }
                                    break;
                                // Gives false only when values[0] is true and
                                // StartUpTrans.M_ngay_lct is "1"; otherwise true.
                                case "ngay_lct":
                                    if (values[0] != DependencyProperty.UnsetValue)
                                    {
                                        bool bSdHdDt = false;
                                        bool.TryParse(values[0].ToString(), out bSdHdDt);
                                        if (bSdHdDt && StartUpTrans.M_ngay_lct.Equals("1"))
                                        {
                                            bValue = false;
                                        }
                                    }
                                    break;
                                // When values[0] is true the field becomes false unless values[1]
                                // parses to a non-zero integer. Example: values[1] "2" gives true,
                                // while "0" or non-numeric text gives false.
                                case "sd_hddt_yn":
                                    if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                                    {
                                        bool bSdHdDt = false;
                                        int iHD = 0;
                                        bool.TryParse(values[0].ToString(), out bSdHdDt);
                                        int.TryParse(values[1].ToString(), out iHD);
                                        if (bSdHdDt)
                                        {
                                            bValue = false;
                                            if (!iHD.Equals(0))
                                            {
                                                bValue = true;
                                            }
                                        }
                                    }

                                    break;
                                // All three values must be set; otherwise the default true stands.
                                case "xu_ly_hddt":
                                    if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue && values[2] != DependencyProperty.UnsetValue)
                                    {
                                        bool bSdHdDt = false;
                                        bool bUbo = false;
                                        int iHT = 0;
                                        bool.TryParse(values[0].ToString(), out bSdHdDt);
                                        bool.TryParse(values[1].ToString(), out bUbo);
                                        int.TryParse(values[2].ToString(), out iHT);
                                        bValue = true;
                                        // False only for the exact combination: values[0] true,
                                        // values[2] parsing to 1 and values[1] false. Example:
                                        // ("True","False","1") gives false and ("True","True","1")
                                        // gives true.
                                        if (bSdHdDt && iHT.Equals(1) && !bUbo) bValue = false;
                                    }
                                    break;
                                // Returns directly from every path instead of using bValue, so the
                                // order of the checks below decides the result.
                                case "tk_thue_no_IsReadOnly":
                                    //0 M_SD_HDDT
                                    //1 Xu_ly_hddt
                                    //2 TK_THUE_NO_BL
                                    var ishddt = false;
                                    // An unset or non-boolean values[1] leaves ishddt false, and
                                    // the next check then returns true.
                                    if (values[1] != DependencyProperty.UnsetValue) bool.TryParse(values[1].ToString(), out ishddt);

                                    string sdhddt = "",
                                    tk_thue_bl = "";
                                    if (values[0] != DependencyProperty.UnsetValue && values[0] != null) sdhddt = values[0].ToString();

                                    // values[1] acts as the gate: unless it is true, nothing else
                                    // is consulted.
                                    if (!ishddt)
                                        return true;

                                    // values[0] is compared as text, so only the exact string "1"
                                    // (not "True") makes the field editable at this step.
                                    if (sdhddt == "1")//Neu dung hddt thi
                                        return false;

                                    // With only two bound values, or a null or unset third value,
                                    // this block is skipped and the result is true.
                                    if (values.Length > 2 && values[2] != DependencyProperty.UnsetValue && values[2] != null)
                                    {
                                        tk_thue_bl = values[2].ToString();
                                        // A blank third value and any third value other than "1"
                                        // both give false. Example: values ("0","True","") returns
                                        // false; values ("0","True","1") returns true.
                                        if (tk_thue_bl.Trim() == "")
                                            return false;

                                        if (tk_thue_bl != "1")
                                            return false;
                                    }


                                    return true;
                                // Checks values[0] and values[1] for UnsetValue but also reads
                                // values[2], so the binding must supply at least three values. The
                                // result is returned here rather than falling through to the end.
                                case "ht_tt":
                                    if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                                    {
                                        bool bSdHdDt = false;
                                        bool bQC = false;
                                        bool isCheckGuiMail = false;
                                        bool.TryParse(values[0].ToString(), out bSdHdDt);
                                        bool.TryParse(values[1].ToString(), out bQC);
                                        bool.TryParse(values[2].ToString(), out isCheckGuiMail);
                                        bValue = true;
                                        // When values[1] is true, values[0] and values[2] must
                                        // both be true to give false. When values[1] is false,
                                        // values[0] alone decides. Example:
                                        // ("True","True","False") gives true and
                                        // ("True","False","False") gives false.
                                        if (bQC)
                                        {
                                            if (bSdHdDt && isCheckGuiMail)
                                            {
                                                bValue = false;
                                            }
                                        }
                                        else
                                        {
                                            if (bSdHdDt)
                                            {
                                                bValue = false;
                                            }
                                        }

                                    }

                                    return bValue;
                            }

                            break;
                        // Detail-line fields. Many cases first ask StartUp.IsReadOnlyByType with
                        // the field name and one bound value, and several return true when another
                        // bound value trims to "90". The position of each of those values differs
                        // per case.
                        case "CT":

                            //0
                            //1 SD_HDDT
                            //2 UBo
                            //3 MODE
                            //3 EXPORT_TYPE
                            //11 SODH
                            switch (strParameter[1])
                            {
                                // These five fields share one rule: values[0] parsing as the
                                // integer 1 gives false. Any other integer, or text that is not an
                                // integer, leaves true. A null values[0] throws.
                                case "ma_kh_i":
                                case "ngay_ct0":
                                case "so_ct0":
                                case "so_seri0":
                                case "han_tt":
                                    int iMode = 0;
                                    int.TryParse(values[0].ToString(), out iMode);
                                    if (iMode.Equals(1))
                                        bValue = false;
                                    break;
                                // Needs values[0..2] set and also reads values[3] and values[4],
                                // so five bound values are required. Checks run in order, and the
                                // first one that holds returns true.
                                case "gia_nt2":

                                    //0 data_field
                                    //1 SD_HDDT
                                    //2 ireadonly
                                    //3 mode
                                    //4 export_type
                                    //5 Mode
                                    //6 Note2

                                    if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue && values[2] != DependencyProperty.UnsetValue)
                                    {
                                        // IsReadOnlyByType receives the field name taken from the
                                        // parameter, not the group, together with the trimmed
                                        // values[3].
                                        if (StartUp.IsReadOnlyByType(strParameter[1], values[3].ToString().Trim()))
                                            return true;

                                        if (values[4].ToString().Trim() == "90") return true;

                                        // Only after the type and "90" checks pass does values[1]
                                        // matter: it must be true, and values[2] must be false,
                                        // for the field to become false.
                                        bool bSdHdDt = false;
                                        bool.TryParse(values[1].ToString(), out bSdHdDt);
                                        if (!bSdHdDt)
                                            return true;

                                        bool bUbo = false;
                                        bool.TryParse(values[2].ToString(), out bUbo);

                                        if (bUbo)
                                            return true;

                                        return false;
                                    }

                                    break;
                                // Needs values[0..3] set and reads up to values[7], so eight bound
                                // values are required. The final test also reads ty_gia from the
                                // first transaction row.
                                case "gia2":
                                    //0 data_field
                                    //1 gia_nt2
                                    //2 tien2
                                    //3 SD_HDDT
                                    //4 ireadonly
                                    //5 mode
                                    //6 export_type
                                    //7 Mode
                                    //8 Note2

                                    if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue
                                        && values[2] != DependencyProperty.UnsetValue && values[3] != DependencyProperty.UnsetValue)
                                    {

                                        // The IsReadOnlyByType argument and the "90" test come
                                        // from values[6] and values[7], so the bound value order
                                        // for this field differs from gia_nt2.
                                        if (StartUp.IsReadOnlyByType(strParameter[1], values[6].ToString().Trim()))
                                            return true;

                                        if (values[7].ToString().Trim() == "90") return true;

                                        bool bSdHdDt = false;
                                        bool bUbo = false;
                                        bool.TryParse(values[3].ToString(), out bSdHdDt);
                                        bool.TryParse(values[5].ToString(), out bUbo);

                                        if (!bSdHdDt)
                                            return true;

                                        if (bUbo)
                                            return true;

                                        // values[1] and ty_gia are parsed as decimals, and failed
                                        // parses leave zero. values[2] is read as a boolean, and a
                                        // failed parse leaves it false.
                                        decimal dGiaNT2 = 0, dTienNT2 = 0, dTyGia = 0;
                                        bool bTly;
                                        decimal.TryParse(values[0].ToString(), out dGiaNT2);
                                        decimal.TryParse(values[1].ToString(), out dTienNT2);
                                        bool.TryParse(values[2].ToString(), out bTly);
                                        decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(),
                                            out dTyGia);

                                        // Example: values[1] "0" with ty_gia 23000 gives false;
                                        // values[1] "150" with ty_gia 23000 and values[2] "False"
                                        // leaves true.
                                        if (dTienNT2 == 0 || dTyGia == 0 || bTly)
                                            bValue = false;
                                    }

                                    break;
                                // Needs values[0..4] set and reads values[5] for IsReadOnlyByType.
                                // When values[3] is false, the field stays true.
                                case "tien_nt2":
                                    //0
                                    //1 tien2
                                    //2 tl_ck
                                    //3 SD_HDDT
                                    //4 UBo
                                    //5 mode
                                    //6 export_type
                                    //7 Mode
                                    //8 Note2

                                    if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue
                                        && values[2] != DependencyProperty.UnsetValue && values[3] != DependencyProperty.UnsetValue
                                        && values[4] != DependencyProperty.UnsetValue)
                                    {

                                        if (StartUp.IsReadOnlyByType(strParameter[1], values[5].ToString().Trim()))
                                            return true;

                                        bool bSdHdDt = false;
                                        bool.TryParse(values[3].ToString(), out bSdHdDt);

                                        // With values[3] true, a true values[4] returns true at
                                        // once. Otherwise a zero values[0], a zero values[1] or a
                                        // true values[2] gives false. Example:
                                        // ("0","200","False","True","False") gives false.
                                        if (bSdHdDt)
                                        {
                                            decimal dNT = 0, dVND = 0;
                                            bool bTlck;
                                            bool bUbo = false;
                                            decimal.TryParse(values[0].ToString(), out dNT);
                                            decimal.TryParse(values[1].ToString(), out dVND);
                                            bool.TryParse(values[2].ToString(), out bTlck);
                                            bool.TryParse(values[4].ToString(), out bUbo);
                                            if (bUbo) return true;
                                            if (dNT == 0 || dVND == 0 || bTlck)
                                                bValue = false;
                                        }
                                    }
                                    break;
                                // Has no UnsetValue guard, so every position up to values[5] must
                                // hold a non-null value. The rule uses values[0], values[1],
                                // values[4] and ty_gia from the first transaction row.
                                case "tien2":
                                    //0  data_field
                                    //1 gia2
                                    //2 tl_ck
                                    //3 SD_HDDT
                                    //4 UBo
                                    //5 mode
                                    //6 export_type
                                    //7 Mode
                                    //8 Note2

                                    if (StartUp.IsReadOnlyByType(strParameter[1], values[5].ToString().Trim()))
                                        return true;

                                    // Failed decimal parses leave zero and failed boolean parses
                                    // leave false, so missing text pushes the result toward false
                                    // through the test below.
                                    decimal iTien = 0, dTyGiaGia2 = 0;
                                    bool bTlckt, bUbot;
                                    bool.TryParse(values[1].ToString(), out bTlckt);
                                    bool.TryParse(values[4].ToString(), out bUbot);
                                    decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(),
                                                                            out dTyGiaGia2);
                                    decimal.TryParse(values[0].ToString(), out iTien);

                                    // A true values[4] makes the field true before the amount and
                                    // ty_gia are considered.
                                    if (bUbot)
                                        return true;

                                    bool.TryParse(values[4].ToString(), out bUbot);
                                    if (bUbot) return true;

                                    // Example: values[0] "0" gives false; values[0] "1000" with
                                    // ty_gia 1 and values[1] "False" stays true.
                                    if (iTien == 0 || dTyGiaGia2 == 0 || bTlckt)
                                        bValue = false;
                                    break;
                                // Needs values[0] and values[1] set and reads values[2] and
                                // values[3], so four bound values are required.
                                case "so_luong":
                                    if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                                    {
                                        if (StartUp.IsReadOnlyByType(strParameter[1], values[2].ToString().Trim()))
                                            return true;

                                        if (values[3].ToString().Trim() == "90") return true;

                                        bool bSdHdD = false;
                                        bool.TryParse(values[0].ToString(), out bSdHdD);

                                        // values[0] true gives false, but the values[1] check
                                        // below runs afterwards and restores true when values[1]
                                        // is true.
                                        if (bSdHdD)
                                            bValue = false;

                                        bool bUbo = false;
                                        bool.TryParse(values[1].ToString(), out bUbo);
                                        if (bUbo)
                                            bValue = true;

                                    }
                                    break;
                                // Parses values[0] as a decimal, so "1" gives false while any
                                // other number or unparsable text keeps true.
                                case "ma_kh2":
                                    decimal dMode2 = 0;
                                    decimal.TryParse(values[0].ToString(), out dMode2);
                                    if (dMode2 == 1)
                                        bValue = false;
                                    break;
                                // Has no UnsetValue guard and reads values[0], values[2] and
                                // values[3]. After the type and "90" checks, a true values[0]
                                // alone gives false.
                                case "tk_thue_i":
                                    //0
                                    //1 SD_HDDT
                                    //2 UBo
                                    //3 MODE
                                    //4 export_type
                                    //5 Note2

                                    if (StartUp.IsReadOnlyByType(strParameter[1], values[2].ToString().Trim()))
                                        return true;

                                    if (values[3].ToString().Trim() == "90") return true;

                                    bool bSdHdD1 = false;
                                    bool.TryParse(values[0].ToString(), out bSdHdD1);

                                    if (bSdHdD1)
                                        bValue = false;
                                    break;
                                // Gives false when values[0] is zero or does not parse, or when
                                // values[1] is true. Example: ("0","False") gives false;
                                // ("5","False") stays true.
                                case "ck":
                                    decimal dCK = 0;
                                    bool bUb = false;
                                    bool.TryParse(values[1].ToString(), out bUb);
                                    decimal.TryParse(values[0].ToString(), out dCK);
                                    if (dCK == 0 || bUb)
                                        bValue = false;
                                    break;
                                // The opposite of the ck zero rule: a non-zero values[0] gives
                                // false, and a zero or unparsable value stays true.
                                case "ck_nt":
                                    decimal dCK_nt = 0;
                                    decimal.TryParse(values[0].ToString(), out dCK_nt);
                                    if (dCK_nt != 0)
                                        bValue = false;
                                    break;
                                // Reads values[0..5]. After the type and "90" checks, the field
                                // can become false only when values[2] is true.
                                case "thue_nt":
                                    //0
                                    //1 UBo
                                    //2 SD_HDDT
                                    //3 Tl_hh0
                                    //4 MODE
                                    //5 export_type
                                    //6 Note2

                                    if (StartUp.IsReadOnlyByType(strParameter[1], values[4].ToString().Trim()))
                                        return true;

                                    if (values[5].ToString().Trim() == "90") return true;

                                    decimal dThue = 0;
                                    bool bUbo1 = false;
                                    bool bSdHdDNt = false;
                                    bool.TryParse(values[1].ToString(), out bUbo1);
                                    bool.TryParse(values[2].ToString(), out bSdHdDNt);

                                    decimal.TryParse(values[0].ToString(), out dThue);

                                    bool bIsHh0_opt = false;
                                    bool.TryParse(values[3].ToString(), out bIsHh0_opt);
                                    // With values[2] true, the field becomes false when values[0]
                                    // is zero or values[1] is true, unless values[3] parses as
                                    // true. Example: ("0","False","True","False",...) gives false;
                                    // with values[3] "True" it stays true.
                                    if (bSdHdDNt)
                                    {
                                        if ((dThue == 0 || bUbo1) && bIsHh0_opt != true)
                                            bValue = false;
                                    }
                                    break;
                                // Reads up to values[6] with no UnsetValue guard. The "90" test
                                // uses values[6], the values[3..4] override flag comes from
                                // values[4], and this case makes no IsReadOnlyByType call.
                                case "thue":
                                    //0
                                    //1 UBo
                                    //2 SD_HDDT
                                    //3 Tl_hh0
                                    //4 MODE
                                    //5 export_type
                                    //6 Note2

                                    if (values[6].ToString().Trim() == "90") return true;

                                    decimal dThue1 = 0;
                                    bUbo1 = false;
                                    bool bSdHdDThue = false;
                                    bool.TryParse(values[1].ToString(), out bUbo1);
                                    bool.TryParse(values[2].ToString(), out bSdHdDThue);
                                    decimal.TryParse(values[0].ToString(), out dThue1);

                                    bool bSdHdD2 = false;
                                    bool.TryParse(values[2].ToString(), out bSdHdD2);

                                    bool bIsHh0_opt1 = false;
                                    bool.TryParse(values[4].ToString(), out bIsHh0_opt1);
                                    // Inside this branch values[2] is already true, so the inner
                                    // test reduces to: values[0] zero or values[1] true, and
                                    // values[4] not true.
                                    if (bSdHdD2)
                                    {
                                        if ((dThue1 == 0 || (bUbo1 && bSdHdDThue)) && !bIsHh0_opt1)
                                            bValue = false;
                                    }

                                    break;
                                // When values[1] is true, a blank values[0] or an account for
                                // which StartUp.IsTkMe returns true gives false; otherwise the
                                // field stays true.
                                case "tk_gv":
                                    if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                                    {
                                        bool bMode = false;
                                        bool.TryParse(values[1].ToString(), out bMode);
                                        if (bMode)
                                        {
                                            string sTkDT = values[0].ToString().Trim();

                                            if (sTkDT == "" || StartUp.IsTkMe(sTkDT))
                                                bValue = false;
                                        }
                                    }

                                    break;
                                // Needs values[0..3] set and reads values[4] for IsReadOnlyByType.
                                case "tk_vt":
                                    if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue
                                        && values[2] != DependencyProperty.UnsetValue && values[3] != DependencyProperty.UnsetValue)
                                    {
                                        if (StartUp.IsReadOnlyByType(strParameter[1], values[4].ToString().Trim()))
                                            return true;

                                        bool bMode = false;
                                        bool.TryParse(values[2].ToString(), out bMode);

                                        if (bMode)
                                        {
                                            string sTK_VT = values[1].ToString().Trim();
                                            string sTien = values[3].ToString().Trim();
                                            // With values[2] true, the field becomes false only
                                            // when values[3] is the text "1" and either values[0]
                                            // is the text "1" or StartUp.IsTkMe accepts the
                                            // trimmed values[1].
                                            if (sTien == "1" && (values[0].ToString() == "1" || StartUp.IsTkMe(sTK_VT)))
                                                bValue = false;
                                        }
                                    }
                                    break;
                                // Unconditionally false whenever the form is in edit mode.
                                case "tk_gg":
                                    bValue = false;
                                    break;
                                // values[0] true gives false, and the later values[1] check can
                                // set it back to true, so values[1] takes priority.
                                case "so_hdb":
                                case "ngay_hdb":

                                    bool bUboHdb = false;
                                    bool.TryParse(values[0].ToString(), out bUboHdb);
                                    if (bUboHdb)
                                        bValue = false;

                                    bool bSdHdDt2 = false;
                                    bool.TryParse(values[1].ToString(), out bSdHdDt2);
                                    if (bSdHdDt2)
                                        bValue = true;
                                    break;
                                // Needs values[0] and values[1] set and reads up to values[6].
                                case "2DVT":
                                    //0
                                    //1 UBo
                                    //2 SD_HDDT
                                    //3 MODE
                                    //4 export_type
                                    //5 note2
                                    //6 sodh

                                    if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                                    {
                                        if (StartUp.IsReadOnlyByType(strParameter[1], values[3].ToString().Trim()))
                                            return true;

                                        if (values[6].ToString().Trim() == "90") return true;

                                        bool bC2DVT = false;
                                        bool.TryParse(values[0].ToString(), out bC2DVT);
                                        bool bLock = false;
                                        bool.TryParse(values[1].ToString(), out bLock);

                                        bool bSdHdDt = false;
                                        bool.TryParse(values[2].ToString(), out bSdHdDt);

                                        // A true values[2] or a false values[0] returns true
                                        // before values[1] is looked at.
                                        if (bSdHdDt || !bC2DVT)
                                            return true;

                                        string tuoi = values[4].ToString().Trim();
                                        string stt_rec = values[5].ToString().Trim();

                                        // Only a true values[1] together with a non-blank
                                        // values[5] returns false; every other combination falls
                                        // to the break and gives true.
                                        if (bLock && stt_rec != "")
                                            return false;
                                    }
                                    break;
                                // A "1" in StartUp.M_MUTI_TAX_HDDT returns true before any bound
                                // value is read.
                                case "t_thue_nt_readOnly":
                                    if (StartUp.M_MUTI_TAX_HDDT == "1")
                                        return true;

                                    if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue
                                        && values[2] != DependencyProperty.UnsetValue)
                                    {
                                        bool bSdHdDt = false;
                                        bool.TryParse(values[1].ToString(), out bSdHdDt);
                                        if (bSdHdDt)
                                        {
                                            bool bManual = false;
                                            bool.TryParse(values[2].ToString(), out bManual);
                                            // With values[1] true, the field is false only when
                                            // values[0] is the text "1" and values[2] is not true.
                                            // Example: ("1","True","False") gives false;
                                            // ("1","True","True") gives true.
                                            if (values[0].ToString() == "1" && bManual == false)
                                                bValue = false;
                                            else
                                                bValue = true;
                                        }
                                        else
                                            bValue = true;
                                    }
                                    break;
                                // Same gate on StartUp.M_MUTI_TAX_HDDT as t_thue_nt_readOnly, but
                                // it takes four bound values, and the boolean positions shift by
                                // one.
                                case "t_thue_readOnly":
                                    if (StartUp.M_MUTI_TAX_HDDT == "1")
                                        return true;

                                    if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue
                                        && values[2] != DependencyProperty.UnsetValue && values[3] != DependencyProperty.UnsetValue)
                                    {
                                        bool bSdHdDt = false;
                                        bool.TryParse(values[2].ToString(), out bSdHdDt);
                                        if (bSdHdDt)
                                        {
                                            bool bManual = false;
                                            bool.TryParse(values[3].ToString(), out bManual);
                                            // Both values[0] and values[1] must be the text "1",
                                            // with values[3] not true, for the field to become
                                            // false when values[2] is true.
                                            if (values[0].ToString() == "1" && values[1].ToString() == "1"
                                                && bManual == false)
                                                bValue = false;
                                            else
                                                bValue = true;
                                        }
                                        else
                                            bValue = true;
                                    }
                                    break;
                                // Needs values[0] set and reads values[2] for IsReadOnlyByType. A
                                // false values[0] keeps true.
                                case "ma_kho_i":
                                    if (values[0] != DependencyProperty.UnsetValue)
                                    {
                                        if (StartUp.IsReadOnlyByType(strParameter[1], values[2].ToString().Trim()))
                                            return true;
                                        bool bSdHdDt = false;
                                        bool.TryParse(values[0].ToString(), out bSdHdDt);
                                        if (bSdHdDt)
                                        {
                                            string sVT = "";
                                            if (values[1] != DependencyProperty.UnsetValue)
                                                sVT = values[1].ToString().Trim();
                                            // With values[0] true, the result is simply whether
                                            // values[1] is the text "1". An unset values[1]
                                            // becomes "" and gives false.
                                            bValue = sVT == "1";
                                        }
                                    }
                                    break;
                                // Returns the inverse of values[0] once IsReadOnlyByType with
                                // values[1] says no, so a true values[0] gives false. An unset
                                // values[0] falls through to true.
                                case "tk_dt":
                                    if (values[0] != DependencyProperty.UnsetValue)
                                    {
                                        if (StartUp.IsReadOnlyByType(strParameter[1], values[1].ToString().Trim()))
                                            return true;
                                        bool bSdHdDt = false;
                                        bool.TryParse(values[0].ToString(), out bSdHdDt);
                                        return !bSdHdDt;
                                    }
                                    break;
                                // Needs values[0] set and reads values[3] and values[4] for the
                                // type and "90" checks.
                                case "ma_thue_i":
                                    //0
                                    //1 SD_HDDT
                                    //2 UBo
                                    //3 Mode
                                    //4 Export_type
                                    //5 Note2

                                    if (values[0] != DependencyProperty.UnsetValue)
                                    {
                                        if (StartUp.IsReadOnlyByType(strParameter[1], values[3].ToString().Trim()))
                                            return true;

                                        if (values[4].ToString().Trim() == "90") return true;

                                        bool bSdHdDt = false;
                                        bool.TryParse(values[0].ToString(), out bSdHdDt);

                                        bool bUB = false;
                                        bool.TryParse(values[1].ToString(), out bUB);

                                        // Only when values[0] is true, values[1] is not true and
                                        // at least three values are bound does values[2] decide,
                                        // giving true only for the text "1". Any other path keeps
                                        // true.
                                        if (bSdHdDt && !bUB && values.Length > 2)
                                        {
                                            string sVT = "";
                                            if (values[2] != DependencyProperty.UnsetValue)
                                                sVT = values[2].ToString().Trim();
                                            bValue = sVT == "1";
                                        }
                                    }
                                    break;
                                // A false or unparsable values[0] returns true. Otherwise
                                // StartUp.IsReadOnlyItemName decides, using the trimmed values[1]
                                // and values[2].
                                case "ten_vt":
                                    if (values[0] != DependencyProperty.UnsetValue)
                                    {
                                        bool bSyvario = false;
                                        bool.TryParse(values[0].ToString(), out bSyvario);

                                        if (!bSyvario)
                                            return true;

                                        string datafield = values[1].ToString().Trim();
                                        string caption = values[2].ToString().Trim();

                                        return StartUp.IsReadOnlyItemName(datafield, caption);
                                    }
                                    break;
                                // Returns true when values[1] is true. Otherwise the field is
                                // false only when values[2] trims to "51". An unset values[2] is
                                // treated as "".
                                case "so_khung":
                                case "so_may":
                                    if (values[0] != DependencyProperty.UnsetValue)
                                    {
                                        bool bSdHdB = false;
                                        bool.TryParse(values[1].ToString(), out bSdHdB);

                                        if (bSdHdB)
                                            return true;

                                        //Mode
                                        string sX15 = values[2].ToString().Trim();
                                        if (values[2] == DependencyProperty.UnsetValue)
                                            sX15 = "";

                                        return sX15 != "51";
                                    }
                                    break;
                                // Same shape as so_khung and so_may, but values[2] must trim to
                                // "52" for the field to become false.
                                case "bien_kiem_soat_ptvc":
                                    if (values[0] != DependencyProperty.UnsetValue)
                                    {
                                        bool bSdHdB = false;
                                        bool.TryParse(values[1].ToString(), out bSdHdB);

                                        if (bSdHdB)
                                            return true;

                                        //Mode
                                        string sX15 = values[2].ToString().Trim();
                                        if (values[2] == DependencyProperty.UnsetValue)
                                            sX15 = "";

                                        return sX15 != "52";
                                    }
                                    break;
                                // Same shape again for these four fields: values[2] must trim to
                                // "53" for false, and a true values[1] returns true first.
                                case "ten_nguoi_gui_hang":
                                case "dc_nguoi_gui_hang":
                                case "mst_nguoi_gui_hang":
                                case "sodd_nguoi_gui_hang":
                                    if (values[0] != DependencyProperty.UnsetValue)
                                    {
                                        bool bSdHdB = false;
                                        bool.TryParse(values[1].ToString(), out bSdHdB);

                                        if (bSdHdB)
                                            return true;

                                        //Mode
                                        string sX15 = values[2].ToString().Trim();
                                        if (values[2] == DependencyProperty.UnsetValue)
                                            sX15 = "";

                                        return sX15 != "53";
                                    }
                                    break;
                            }

                            break;
                    }
                }

            // Reached when not in edit mode, for unknown groups or fields, and by every case that
            // breaks instead of returning.
            return bValue;
        }

        /// <summary>
        /// Throws, so the MultiBinding must not push values back to its sources.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Returns true when the bound value's text is empty or only whitespace. A null value throws on
    /// ToString instead of counting as empty.
    /// </summary>
    class StringEmpty : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.IsNullOrEmpty(value.ToString().Trim());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Dùng biding cho nút thêm xóa 
    /// </summary>
    class IdRecordConverterXamDataGrid : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Unboxes value directly as int, so the bound value must be a boxed int; a long, a string
        /// or null throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Turns a zero-based index into a one-based display number, for example 0 becomes 1
            // and 4 becomes 5.
            return (int)value + 1;
        }

        /// <summary>
        /// Passes the value back as is, without subtracting the one added in Convert.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return value;
        }

        #endregion
    }
}
