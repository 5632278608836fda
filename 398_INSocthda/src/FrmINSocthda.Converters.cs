/*
 * Decides, for WPF bindings on a voucher form, whether a header, detail or allocation field is
 * read-only: the converter gets a "group;field" parameter and an ordered array of bound values,
 * and returns true to lock the field or false to let the user edit it. Each rule reads the values
 * by position, so every binding must supply its values in the order the matching case expects. All
 * rules also read shared static state: the form's edit-mode and e-invoice flags, StartUp settings
 * and lookups, and the exchange rate in the first row of the transaction header table. Every path
 * not explicitly opened ends at the final return true, so a field stays locked unless a rule
 * clears it. Two small single-value converters test text for emptiness or pass an account code to
 * a StartUp check.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SmVoucherLib;
using JalroTra;
using SmErrorLib;
using Infragistics.Windows.DataPresenter;
using SmDefine;
using LorlaNor;
using Microsoft.Win32;
using System.Windows.Media.Effects;
using InvtLib;
using Infragistics.Windows.Editors;

using CALMEVIA;
using Infragistics.Windows.Controls;
using System.Data.SqlClient;
using System.Windows.Forms;
using ArapLib;
using System.Windows.Markup;
using FA11Einvoice;
using System.Globalization;

namespace INSocthda
{
    /// <summary>
    /// Interaction logic for FrmINSocthda.xaml
    /// </summary>
    public partial class FrmINSocthda : FormTrans, IComponentConnector
    {
        /// <summary>
        /// Pairs a text key with a decimal amount; as a struct it is copied by value when assigned
        /// or passed.
        /// </summary>
        struct TT_Tkkt
        {
            /// <summary>
            /// Text key held with the amount below.
            /// </summary>
            public string dstk_co;
            /// <summary>
            /// Decimal amount kept with the key above.
            /// </summary>
            public decimal tien;
        }
    }

    /// <summary>
    /// Multi-value converter that returns a boolean lock flag: true keeps the field read-only and
    /// false makes it editable. The parameter selects the rule and the values array supplies that
    /// rule's inputs by position.
    /// </summary>
    internal class BindingReadonly : IMultiValueConverter
    {
        /// <summary>
        /// Works as a two-level dispatch: the first parameter part selects the group (PH, CT or
        /// PBCK) and the second selects the field. A case that finds unset inputs or no matching
        /// condition breaks out to the final return true, so being editable is always an explicit
        /// decision.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Outside edit mode, or while the edit-mode flag is still null, every field is locked
            // before the parameter is read.
            if (FrmINSocthda.IsInEditMode == null || !FrmINSocthda.IsInEditMode.Value) return true;
            // The parameter is expected as "group;field", for example "CT;so_luong"; it must not
            // be null here or ToString throws.
            string[] sParam = parameter.ToString().Split(';');
            // A parameter without a semicolon cannot select a rule, so the field stays locked.
            if (sParam.Length < 2) return true;
            switch (sParam[0])
            {
                #region Đối tượng
                // Header rules; each one reads only the first two or three bound values.
                case "PH":
                    switch (sParam[1])
                    {
                        // Once both inputs are bound, e-invoice mode wins and locks the field;
                        // otherwise the field is editable only when the StartUp ong_ba setting is
                        // "1".
                        case "ong_ba":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                // IsInEInvoice is read through .Value without a null check, so it
                                // must already hold a value whenever this rule runs.
                                if (FrmINSocthda.IsInEInvoice.Value) return true;
                                if (StartUp.M_ong_ba.Equals("1")) return false;
                            }
                            break;
   
                        // The flag is parsed as an integer: "0" opens the field and any nonzero
                        // number locks it. Text that does not parse also becomes 0, so it opens
                        // the field too.
                        case "sd_hddt_yn":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                int nNotUse = 0;
                                int.TryParse(values[1].ToString(), out nNotUse);
                                return nNotUse != 0;
                            }
                            break;

                        // Opens the field only outside e-invoice mode when the third value parses
                        // to exactly 1; any other number, or text that does not parse, leaves it
                        // locked.
                        case "xu_ly_hddt":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue &&
                                values[2] != DependencyProperty.UnsetValue)
                            {
                                int is_posted = 0;
                                int.TryParse(values[2].ToString(), out is_posted);
                                if (!FrmINSocthda.IsInEInvoice.Value && is_posted == 1) return false;
                            }
                            break;

                        // Needs both the StartUp ngay_lct setting and the first bound value to
                        // equal "1" before the date can be edited.
                        case "ngay_lct":
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                if (StartUp.M_ngay_lct.Equals("1"))
                                {
                                    if (values[0].ToString().Equals("1")) return false;
                                }
                            }
                            break;
                    }
                    break;
                #endregion

                #region Chi tiết
                // Detail-row rules. The "ck" rule is handled in its own switch; every other field
                // falls through to the second switch guarded by emptyP0.
                case "CT":
                    // Stays true for every field except "ck", so the second switch runs for all
                    // other detail fields.
                    bool emptyP0 = true;
                    switch (sParam[1])
                    {
                        // Needs the first eight values bound; values[8] is the type code for
                        // IsReadOnlyByType and values[9] is the code compared with "90".
                        case "ck":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue && values[2] != DependencyProperty.UnsetValue
                                    && values[3] != DependencyProperty.UnsetValue && values[4] != DependencyProperty.UnsetValue
                                    && values[5] != DependencyProperty.UnsetValue && values[6] != DependencyProperty.UnsetValue && values[7] != DependencyProperty.UnsetValue)
                            {
                                // The type-based lock is checked first, so
                                // StartUp.IsReadOnlyByType can lock this field whatever the other
                                // inputs are.
                                if (StartUp.IsReadOnlyByType(sParam[1], values[8].ToString().Trim())) return true;
                                // A code of "90" in values[9] locks the discount field in every
                                // case.
                                if (values[9].ToString().Trim().Equals("90")) return true;
                                bool ck_km_yn = false;
                                bool.TryParse(values[6].ToString(), out ck_km_yn);
                                string km_ck = values[7].ToString().Trim();
                                // Anything other than "0" in values[7], including empty text,
                                // locks the field.
                                if (!km_ck.Equals("0")) return true;
                                if (FrmINSocthda.IsInEInvoice.Value) return true;
                                // Even when the lock checks above pass, the field opens only if
                                // values[6] parses to true; bool.TryParse accepts only "True" or
                                // "False" in any case, so other text counts as false.
                                if (ck_km_yn)
                                {
                                    decimal gia_nt = 0, ty_gia = 0, gia = 0;
                                    bool km_yn = false;
                                    decimal.TryParse(values[0].ToString(), out gia_nt);
                                    bool.TryParse(values[1].ToString(), out km_yn);
                                    decimal.TryParse(values[4].ToString(),out gia);
                                    // The exchange rate is read from the first row of the default
                                    // view of table 0 in the transaction data set, so that row
                                    // must exist whenever this rule runs.
                                    decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);

                                    // Opens when the row is flagged by values[1] or has a zero
                                    // converted price, and the base price is nonzero. Example:
                                    // gia_nt 0 and ty_gia 23000 give a product of 0, so with gia
                                    // 50000 the field opens; with gia 0 it stays locked.
                                    if ((km_yn || gia_nt * ty_gia == 0) && gia != 0) return false;
                                }
                            }
                            // Runs after the "ck" case whether its inputs were bound or not, so
                            // "ck" never reaches the second switch.
                            emptyP0 = false;
                            break;
                    }

                    #region emptyP0
                    // Every detail field except "ck" arrives here with the same values array, read
                    // by each case under its own layout.
                    if (emptyP0)
                    {
                        switch (sParam[1])
                        {
                            // Needs values 0, 1 and 3 bound; values[4] feeds the type check and
                            // values[6] is the "90" code.
                            case "so_luong":
                                if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue && values[3] != DependencyProperty.UnsetValue)
                                {
                                    if (StartUp.IsReadOnlyByType(sParam[1], values[4].ToString().Trim())) return true;
                                    if (FrmINSocthda.IsInEInvoice.Value) return true;
                                    // A non-empty code in values[5] locks the quantity, but only
                                    // when that value is bound; an unbound value skips this test.
                                    if (values[5] != DependencyProperty.UnsetValue)
                                    {
                                        string km_ck = values[5].ToString().Trim();
                                        if (!km_ck.Equals(""))
                                        {
                                            return true;
                                        }
                                    }
                                    if (values[6].ToString().Trim().Equals("90")) return true;
                                    // The quantity is editable only when values[2] has text: empty
                                    // text returns true (locked) and any text returns false.
                                    return values[2].ToString().Equals("");
                                }
                                break;

                            // Only values[1] is checked for binding, yet values 3 to 6 are still
                            // read, so they must be present in the array.
                            case "ck_nt":
                                if (values[1] != DependencyProperty.UnsetValue)
                                {
                                    if (StartUp.IsReadOnlyByType(sParam[1], values[5].ToString().Trim())) return true;
                                    bool ck_km_yn = false;
                                    bool.TryParse(values[3].ToString(), out ck_km_yn);
                                    string km_ck = values[4].ToString().Trim();
                                    if (!km_ck.Equals("0")) return true;
                                    // Opens only for a row flagged by values[3], outside e-invoice
                                    // mode, whose code in values[6] is not "90"; otherwise the
                                    // break leaves it locked.
                                    if (ck_km_yn && !FrmINSocthda.IsInEInvoice.Value && !values[6].ToString().Trim().Equals("90")) return false;
                                }
                                break;

                            // values[2] is the type code and values[3] the code compared with
                            // "90"; the field opens when values[0] parses to true.
                            case "km_ck":
                                if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                                {
                                    if (StartUp.IsReadOnlyByType(sParam[1], values[2].ToString().Trim())) return true;
                                    if (FrmINSocthda.IsInEInvoice.Value) return true;
                                    bool km_yn = false;
                                    bool.TryParse(values[0].ToString(), out km_yn);
                                    // With km_yn true and a code of, for example, "01", the field
                                    // opens; the same row with code "90" stays locked.
                                    if (km_yn && !values[3].ToString().Trim().Equals("90")) return false;
                                }
                                break;

                            // Returns a result directly once its four inputs are bound, so it
                            // never reaches the final return true.
                            case "gia_nt2":
                                if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue
                                    && values[2] != DependencyProperty.UnsetValue && values[3] != DependencyProperty.UnsetValue)
                                {
                                    if (StartUp.IsReadOnlyByType(sParam[1], values[4].ToString().Trim())) return true;
                                    decimal gia_nt = 0;
                                    decimal.TryParse(values[0].ToString(), out gia_nt);
                                    // Locked in e-invoice mode, when the code in values[5] is
                                    // "90", or when the parsed price is 0, and editable otherwise.
                                    // Example: gia_nt 120.5 outside e-invoice mode with code "01"
                                    // gives false, so the field can be edited.
                                    if (!(!FrmINSocthda.IsInEInvoice.Value && !values[5].ToString().Trim().Equals("90")) || gia_nt.Equals(0)) return true;
                                    return false;
                                }

                                break;

                            // Needs values 0 to 5 bound; values[6] feeds the type check and
                            // values[4] is compared with "1".
                            case "tien_nt2":
                                #region Thành tiền
                                if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue
                                    && values[2] != DependencyProperty.UnsetValue && values[3] != DependencyProperty.UnsetValue
                                    && values[4] != DependencyProperty.UnsetValue && values[5] != DependencyProperty.UnsetValue)
                                {
                                    if (StartUp.IsReadOnlyByType(sParam[1], values[6].ToString().Trim())) return true;
                                    decimal so_luong = 0, gia_nt = 0;
                                    bool km_yn = false;
                                    bool.TryParse(values[2].ToString(), out km_yn);
                                    decimal.TryParse(values[0].ToString(), out so_luong);
                                    decimal.TryParse(values[1].ToString(), out gia_nt);
                                    
                                    // Opens when there is no usable amount (quantity 0, or
                                    // quantity × price 0) or the row is flagged, unless values[4]
                                    // is "1" while StartUp.M_THUE_KM_CK is 0. Example: quantity 5
                                    // and price 0 give 0, so the field opens; if values[4] is "1"
                                    // and M_THUE_KM_CK is 0, it stays locked.
                                    if ((so_luong == 0 || so_luong * gia_nt == 0 || km_yn)
                                        && (!values[4].ToString().Trim().Equals("1") || StartUp.M_THUE_KM_CK != 0))
                                        return false;
                                }

                                break;
                                #endregion

                            // values[4] and values[6] are not read; values[7] is the type code and
                            // values[8] the "90" code.
                            case "gia2":
                            
                                if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue && values[2] != DependencyProperty.UnsetValue
                                    && values[3] != DependencyProperty.UnsetValue && values[5] != DependencyProperty.UnsetValue)
                                {
                                    if (StartUp.IsReadOnlyByType(sParam[1], values[7].ToString().Trim())) return true;
                                    if (values[8].ToString().Trim().Equals("90")) return true;
                                    decimal so_luong = 0, gia_nt = 0, ty_gia = 0;
                                    bool km_yn = false;
                                    decimal.TryParse(values[0].ToString(), out so_luong);
                                    decimal.TryParse(values[1].ToString(), out gia_nt);
                                    bool.TryParse(values[2].ToString(), out km_yn);
                                    decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);
                                    // Needs a nonzero quantity plus either a zero converted price
                                    // (gia_nt × ty_gia) or a flagged row, and no e-invoice mode.
                                    // Example: quantity 2 with gia_nt 0 opens the field, while
                                    // quantity 0 never does.
                                    if (so_luong != 0 && (gia_nt * ty_gia == 0 || km_yn) && !FrmINSocthda.IsInEInvoice.Value) return false;
                                }

                                break;

                            // Reads the amount in values[0] and the flag in values[1], together
                            // with the exchange rate from the header row.
                            case "tien2":
                                if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue
                                    && values[2] != DependencyProperty.UnsetValue && values[4] != DependencyProperty.UnsetValue)
                                {
                                    if (StartUp.IsReadOnlyByType(sParam[1], values[6].ToString().Trim())) return true;
                                    decimal tien_nt = 0, ty_gia = 0;
                                    bool km_yn = false;
                                    decimal.TryParse(values[0].ToString(), out tien_nt);
                                    bool.TryParse(values[1].ToString(), out km_yn);
                                    decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);
                                    // Same shape as the tien_nt2 rule, but it tests the amount ×
                                    // exchange rate product instead of quantity × price: a zero
                                    // product or a flagged row opens it, unless values[4] is "1"
                                    // while M_THUE_KM_CK is 0.
                                    if ((km_yn || tien_nt * ty_gia == 0) && (!values[4].ToString().Trim().Equals("1") || StartUp.M_THUE_KM_CK != 0)) return false;
                                }
                                break;

                            // No bound-value guard precedes these reads, so values 0 to 5 must all
                            // be present and non-null whenever this rule is used.
                            case "thue_nt":
                                {
                                    if (StartUp.IsReadOnlyByType(sParam[1], values[4].ToString().Trim())) return true;
                                    if (values[5].ToString().Trim().Equals("90")) return true;
                                    decimal tien_nt = 0;
                                    bool km_yn = false;
                                    bool.TryParse(values[1].ToString(), out km_yn);
                                    decimal.TryParse(values[0].ToString(), out tien_nt);
                                    bool thue_yn = false;
                                    bool.TryParse(values[3].ToString(), out thue_yn);
                                    // Opens when the amount is 0 or the row is flagged, and only
                                    // while values[3] does not parse to true.
                                    if ((tien_nt == 0 || km_yn) && !thue_yn) return false;
                                }
                                break;

                            // Like thue_nt, this rule reads values without any unset check, so
                            // values 0 to 6 must be present.
                            case "thue":
                                {
                                    if (StartUp.IsReadOnlyByType(sParam[1], values[5].ToString().Trim())) return true;
                                    if (values[6].ToString().Trim().Equals("90")) return true;
                                    decimal tien = 0;
                                    bool ck_yn = false, km_yn = false;
                                    bool.TryParse(values[1].ToString(), out km_yn);
                                    bool.TryParse(values[2].ToString(), out ck_yn);
                                    decimal.TryParse(values[0].ToString(), out tien);
                                    bool thue_yn = false;
                                    bool.TryParse(values[4].ToString(), out thue_yn);
                                    // && binds tighter than ||, so the test reads (tien == 0 ||
                                    // (km_yn && ck_yn)) && !thue_yn: a nonzero amount opens the
                                    // field only when both flags are true.
                                    if ((tien == 0 || km_yn && ck_yn) && !thue_yn) return false;
                                }
                                break;

                            // These three parameters share one rule; the third value is optional
                            // and is checked against the array length before it is read.
                            case "tk_thue_no_IsReadOnly":
                            case "tk_thue_no_AllowEmty":
                            case "ma_kh2_ph":
                                if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                                {
                                    // Opens when values[0] is "1", or when a third value exists
                                    // and equals "0".
                                    if (values[0].ToString().Equals("1") || (values.Length > 2 && values[2].ToString().Equals("0"))) return false;
                                }
                                break;
                            case "t_thue_nt_readOnly":
                                // This setting is checked before any binding test, so a value of
                                // "1" locks the field even while its inputs are unset.
                                if(StartUp.M_MUTI_TAX_HDDT == "1")
                                {
                                    return true;
                                }
                                if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue
                                    && values[2] != DependencyProperty.UnsetValue)
                                {
                                    // values[2] must be bound but is not read; the field opens
                                    // when values[0] is "1" outside e-invoice mode.
                                    if (values[0].ToString().Equals("1") && !FrmINSocthda.IsInEInvoice.Value) return false;
                                }
                                break;
                            case "t_thue_readOnly":
                                if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue
                                    && values[2] != DependencyProperty.UnsetValue && values[3] != DependencyProperty.UnsetValue)
                                {
                                    // Both values[0] and values[1] must be "1", and the form must
                                    // be outside e-invoice mode, for the field to open.
                                    if (values[0].ToString().Equals("1") && values[1].ToString().Equals("1") && !FrmINSocthda.IsInEInvoice.Value) return false;
                                }
                                break;
                            case "tk_vt":
                                if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue
                                    && values[2] != DependencyProperty.UnsetValue && values[3] != DependencyProperty.UnsetValue)
                                {
                                    // The type check here takes values[3], the same value that is
                                    // read below as tk_thue.
                                    if (StartUp.IsReadOnlyByType(sParam[1], values[3].ToString().Trim())) return true;
                                    string km_ck = values[4].ToString().Trim();
                                    string tk_no = values[1].ToString().Trim();
                                    string tk_thue = values[3].ToString().Trim();
                                    string tt18 = values[0].ToString().Trim();
                                    // Opens when tk_thue is "1" and either tt18 is "1" or
                                    // StartUp.IsTkMe accepts the account in values[1].
                                    if (tk_thue.Equals("1") && (tt18.Equals("1") || StartUp.IsTkMe(tk_no)))
                                            return false;
                                    // Also opens for code "71" when tt18 is "1", whatever tk_thue
                                    // holds.
                                    if (km_ck.Equals("71") && tt18.Equals("1"))
                                        return false;
                                }
                                break;

                            case "tk_km_i":
                                if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                                {
                                    if (StartUp.IsReadOnlyByType(sParam[1], values[4].ToString().Trim())) return true;
                                    // Empty text is treated as "0", so only the codes "3" and "4"
                                    // make the account editable.
                                    string so_lo_yn = values[1].ToString().Trim() == "" ? "0" : values[1].ToString().Trim();
                                    if (so_lo_yn == "3" || so_lo_yn == "4") return false;
                                }
                                break;

                            case "tk_ck":
                                if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue
                                    && values[2] != DependencyProperty.UnsetValue)
                                {
                                    if (StartUp.IsReadOnlyByType(sParam[1], values[3].ToString().Trim())) return true;
                                    decimal ck_nt = 0, ck = 0;
                                    decimal.TryParse(values[0].ToString(), out ck_nt);
                                    decimal.TryParse(values[1].ToString(), out  ck);
                                    // Opens when either discount amount is nonzero; text that
                                    // fails to parse counts as 0.
                                    if ((ck_nt != 0 || ck != 0)) return false;
                                }
                                break;


                            case "tk_dt":
                                if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue
                                    && values[2] != DependencyProperty.UnsetValue)
                                {
                                    if (StartUp.IsReadOnlyByType(sParam[1], values[3].ToString().Trim())) return true;
                                    string tk_ck = values[0].ToString().Trim();
                                    string ma_ck = values[2].ToString().Trim();
                                    // Opens when the discount account is empty or accepted by
                                    // StartUp.IsTkMe, and the code in values[2] is empty or "0".
                                    if ((string.IsNullOrEmpty(tk_ck) || StartUp.IsTkMe(tk_ck)) && (ma_ck.Equals("") || ma_ck.Equals("0")))
                                        return false;
                                }
                                break;

                            case "tk_gv":
                                if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                                {
                                    if (StartUp.IsReadOnlyByType(sParam[1], values[4].ToString().Trim())) return true;
                                    string so_luong = values[1].ToString().Trim();
                                    string tk_co = values[2].ToString().Trim();
                                    string tk_dt = values[3].ToString().Trim();
                                    // Empty text is read as "0", which falls into the first group
                                    // of codes below.
                                    if (so_luong == "") so_luong = "0";
                                    // For codes "0", "2" and "4" the result depends on the account
                                    // in values[2]: it is editable only if StartUp.IsTkMe accepts
                                    // that account.
                                    if (so_luong.Equals("0") || so_luong.Equals("2") || so_luong.Equals("4")) return !StartUp.IsTkMe(tk_co);
                                    // For codes "1" and "3" the account in values[3] decides
                                    // instead; any other code falls to the break and stays locked.
                                    if (so_luong.Equals("1") || so_luong.Equals("3")) return !StartUp.IsTkMe(tk_dt);

                                }
                                break;

                            case "tk_thue_i":
                                {
                                    if (StartUp.IsReadOnlyByType(sParam[1], values[3].ToString().Trim())) return true;
                                    if (values[5].ToString().Trim().Equals("90")) return true;
                                    bool thue_yn = false;
                                    int t_thue_nt = 1;
                                    // int.TryParse writes 0 when parsing fails, so the starting
                                    // value of 1 never survives and non-numeric text counts as 0,
                                    // which can open the field.
                                    int.TryParse(values[2].ToString(), out t_thue_nt);
                                    bool.TryParse(values[1].ToString(), out thue_yn);
                                    string ma_thue = values[4].ToString().Trim();
                                    // Opens when the flag parses to true or the parsed value is 0,
                                    // provided the code in values[4] is neither "1" nor "2".
                                    if ((thue_yn || t_thue_nt == 0) && (!ma_thue.Equals("1") && !ma_thue.Equals("2"))) return false;
                                }
                                break;

                            case "tk_thue_co_IsReadOnly":
                                if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                                {
                                    string tk_thue_co = values[0].ToString().Trim();
                                    // An empty account, or one accepted by StartUp.IsTkMe, opens
                                    // the field; values[1] must be bound but is not read.
                                    if (tk_thue_co.Equals("") || StartUp.IsTkMe(tk_thue_co)) return false;
                                }
                                break;

                            case "ma_post":
                                if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                                {
                                    // int.Parse throws FormatException unless values[0] holds
                                    // integer text; the field opens only when the value is 0.
                                    int ma_post = int.Parse(values[0].ToString());
                                    if (ma_post.Equals(0)) return false;
                                }
                                break;

                            case "2DVT":
                                if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                                {
                                    if (StartUp.IsReadOnlyByType(sParam[1], values[3].ToString().Trim())) return true;
                                    bool dvt_yn = false;
                                    bool.TryParse(values[1].ToString(), out dvt_yn);
                                    // e-invoice mode is checked after the type check and before
                                    // the unit code is read, so values 5 and 6 are skipped in that
                                    // mode.
                                    if (FrmINSocthda.IsInEInvoice.Value) return true;
                                    string dvt = values[5].ToString().Trim();
                                    if (values[6] != DependencyProperty.UnsetValue)
                                    {
                                        string km_ck = values[6].ToString().Trim();
                                        if (!km_ck.Equals(""))
                                        {
                                            return true;
                                        }
                                    }
                                    // The second unit opens only when values[1] parses to true and
                                    // the unit code in values[5] is not empty.
                                    if (dvt_yn && !dvt.Equals("")) return false;
                                }
                                break;

                            case "ma_kho_i":
                                #region ma_kho_i
                                if (values[0] != DependencyProperty.UnsetValue)
                                {
                                    if (StartUp.IsReadOnlyByType(sParam[1], values[2].ToString().Trim())) return true;
                                    if (values[3] != DependencyProperty.UnsetValue)
                                    {
                                        string km_ck = values[3].ToString().Trim();
                                        if (!km_ck.Equals(""))
                                        {
                                            return true;
                                        }
                                    }
                                    string so_luong = "";
                                    // An unbound values[1] leaves the code empty, and an empty
                                    // code opens the field.
                                    if (values[1] != DependencyProperty.UnsetValue) so_luong = values[1].ToString().Trim();
                                    // Returns directly: only code "1" locks the warehouse field
                                    // and any other code makes it editable.
                                    return so_luong.Equals("1");
                                }
                                break;

                                #endregion

                            case "ten_vt":
                                #region ten_vt
                                if (values[0] != DependencyProperty.UnsetValue)
                                {
                                    string bal_item = values[1].ToString().Trim();
                                    string tk_di = values[2].ToString().Trim();
                                    // StartUp.IsReadOnlyItemName alone decides the lock from the
                                    // two trimmed values, once values[0] is bound.
                                    return StartUp.IsReadOnlyItemName(bal_item, tk_di);
                                }
                                break;
                                #endregion

                            case "ma_vt":
                                if (values[0] != DependencyProperty.UnsetValue)
                                {
                                    // A row whose item value is still unbound is editable, even in
                                    // e-invoice mode.
                                    if (values[1] == DependencyProperty.UnsetValue) return false;
                                    if (FrmINSocthda.IsInEInvoice.Value) return true;
                                    string item = values[1].ToString().Trim();
                                    // When the item code is empty the field can be edited; once it
                                    // holds a code the field locks.
                                    return (!item.Equals(""));
                                }
                                break;

                            case "ma_thue_i":
                                if (values[0] != DependencyProperty.UnsetValue)
                                {
                                    if (StartUp.IsReadOnlyByType(sParam[1], values[3].ToString().Trim())) return true;
                                    if (values[5].ToString().Trim().Equals("90")) return true;
                                    // In e-invoice mode, or when only two values are bound, this
                                    // block is skipped and the field stays locked.
                                    if (!FrmINSocthda.IsInEInvoice.Value && values.Length > 2)
                                    {
                                        string thue_yn = "";
                                        string t_thue_nt = values[4].ToString().Trim();
                                        // A value of "1" or "2" in values[4] locks the tax code
                                        // before the flag is read.
                                        if (t_thue_nt.Equals("1") || t_thue_nt.Equals("2")) return true;
                                        if (values[2] != DependencyProperty.UnsetValue) thue_yn = values[2].ToString().Trim();
                                        // Only a flag of exactly "1" locks the field; an empty or
                                        // unbound flag leaves it editable.
                                        return thue_yn.Equals("1");
                                    }
                                }
                                break;
                        }
                    }
                    #endregion

                    break;
                #endregion

                #region PBCK
                case "PBCK":
                    switch (sParam[1])
                    {
                        // The three allocation columns share one rule; each column name is passed
                        // on to the type check.
                        case "tl_ck":
                        case "ck_nt":
                        case "ck":
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                string sColumn = sParam[1];
                                if (StartUp.IsReadOnlyByType(sColumn, values[2].ToString().Trim())) return true;
                                string syn_yn = values[1].ToString().Trim();
                                // Only the text "0" in values[1] opens the column; any other
                                // value, including empty text, locks it.
                                return !syn_yn.Equals("0");
                            }
                            break;
                    }
                    break;
                #endregion
            }

            // Fallback for unknown groups or fields, unset inputs, and every rule whose condition
            // fails.
            return true;
        }

        /// <summary>
        /// Only one-way bindings are supported; calling ConvertBack throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    internal class StringEmpty : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns true for empty or whitespace-only text; a null value throws on ToString.
            return string.IsNullOrEmpty(value.ToString().Trim());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    internal class TaiKhoanKhuTrung : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns whatever StartUp.IsTkKt gives for the trimmed text of the bound value.
            return StartUp.IsTkKt(value.ToString().Trim());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
