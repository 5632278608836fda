/*
 * Decides, for WPF bindings on a voucher form, whether header ("PH") and detail ("CT") fields can
 * be edited, and supplies two small single-value helpers. BindingReadonly receives a list of bound
 * values plus a "section;column" parameter and returns a boolean read-only flag, locking the field
 * unless a rule for that column opens it. It reads shared static state: FrmARCTHDR.IsInEditMode,
 * StartUpTrans.M_ngay_lct and the exchange rate in StartUpTrans.DsTrans. StringEmpty tests for
 * blank text, and TaiKhoanKhuTrung forwards trimmed text to StartUp.IsTkKt. None of the three
 * converters supports ConvertBack.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Infragistics.Windows.DataPresenter;
using System.Globalization;
using JalroTra;
using SmVoucherLib;
using System.Data.SqlClient;
using SmErrorLib;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using ArapLib;
using DataGrid = System.Windows.Controls.DataGrid;
using CALMEVIA;
using LordeVik;
using FA11Einvoice;
using System.Security.Cryptography.X509Certificates;

namespace ARCTHDR
{
    /// <summary>
    /// Multi-value converter returning a read-only flag; each column reads its bound values by
    /// position, so the XAML binding for a column must supply them in exactly the order its case
    /// expects.
    /// </summary>
    class BindingReadonly : IMultiValueConverter
    {
        /// <summary>
        /// Starts from "locked". Each case opens the field when its conditions hold and may then
        /// re-lock it, so the order of those checks decides the result. TryParse yields false or 0
        /// for text it cannot parse, so unparsable values behave like false or zero.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any column without a case, and any case whose guarded values are unset, falls
            // through to this default and stays locked.
            bool readOnly = true;
            // A known, false edit-mode flag locks every field before the parameter is examined; a
            // null flag leaves the decision to the column rules.
            if (FrmARCTHDR.IsInEditMode != null && !FrmARCTHDR.IsInEditMode.Value)
                return true;

            // The parameter must hold the section and the column key separated by ';', for example
            // "CT;so_luong"; with fewer than two parts the field is locked.
            string[] param = parameter.ToString().Split(';');
            if (param.Length < 2) return true;

            // These locals are shared by several case labels, because variables declared anywhere
            // in a switch are in scope for the whole switch.
            bool isInitMode; bool isdelH; bool b;
            int i; bool isVatAuto;

            decimal decQ; decimal decGia;

            bool IsVatAnInvoice; bool ischeck;

            decimal _decTyGia;

            switch (param[0])
            {
                #region PHII
                case "PH":
                    switch (param[1])
                    {
                        // values[0] is the init-mode flag, values[2] opens the field together with
                        // it, and values[1] re-locks. Example: (true, false, true) is editable;
                        // (true, true, true) is locked because the re-lock check runs last.
                        case "ong_ba":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                isInitMode = false; isdelH = false; b = false;
                                bool.TryParse(values[0].ToString(), out isInitMode);
                                bool.TryParse(values[2].ToString(), out isdelH);
                                if (isInitMode && isdelH) { readOnly = false; }
                                bool.TryParse(values[1].ToString(), out b);
                                if (b) readOnly = true;
                            }
                            break;
                        // Editable only in init mode and only when StartUpTrans.M_ngay_lct is
                        // exactly "1".
                        case "ngay_lct":
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                isInitMode = false;
                                bool.TryParse(values[0].ToString(), out isInitMode);
                                if (isInitMode && SmVoucherLib.StartUpTrans.M_ngay_lct.Equals("1"))
                                    readOnly = false;
                            }
                            break;
                        // In init mode the field opens only when values[1] parses to 0. Text that
                        // cannot be parsed also gives 0 and opens it, while "2" keeps it locked.
                        case "sd_hddt_yn":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                isInitMode = false;
                                i = 0;
                                bool.TryParse(values[0].ToString(), out isInitMode);
                                Int32.TryParse(values[1].ToString(), out i);

                                if (isInitMode)
                                {
                                    readOnly = false;
                                    if (!i.Equals(0))
                                    {
                                        readOnly = true;
                                    }
                                }
                            }
                            break;
                        // Opens only when all three hold: init mode, values[2] equal to 1, and
                        // values[1] false. Any other combination stays locked.
                        case "xu_ly_hddt":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue && values[2] != DependencyProperty.UnsetValue)
                            {
                                isInitMode = false; isdelH = false; i = 0;
                                bool.TryParse(values[0].ToString(), out isInitMode);
                                bool.TryParse(values[1].ToString(), out isdelH);
                                Int32.TryParse(values[2].ToString(), out i);
                                readOnly = true;
                                if (isInitMode && i.Equals(1) && !isdelH)
                                    readOnly = false;
                            }
                            break;
                        // Returns its own result. When values[1] is true, init mode and values[2]
                        // must both be true; otherwise init mode alone opens the field. Example:
                        // (true, true, false) is locked and (true, false, false) is editable.
                        case "ht_tt":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                isInitMode = false; isdelH = false; b = false;
                                bool.TryParse(values[0].ToString(), out isInitMode);
                                bool.TryParse(values[1].ToString(), out isdelH);
                                bool.TryParse(values[2].ToString(), out b);
                                readOnly = true;
                                if (isdelH)
                                {
                                    if (isInitMode && b) { readOnly = false; }
                                }
                                else
                                {
                                    if (isInitMode) { readOnly = false; }
                                }
                                return readOnly;
                            }
                            break;
                    }
                    break;
                #endregion
                case "CT":
                    if (FrmARCTHDR.IsInEditMode != null)
                    {
                        if (!FrmARCTHDR.IsInEditMode.Value) return true;
                    }
                    // The column key picks the rule. Most rules read an init-mode flag and a lock
                    // flag at fixed positions in values.
                    string columnKey = param[1];

                    switch (columnKey)
                    {
                        // These five columns are editable only when values[0] parses to exactly 1.
                        // A count of 0, 2 or unparsable text keeps them locked.
                        case "ma_kh_i":
                        case "ngay_ct0":
                        case "so_ct0":
                        case "so_seri0":
                        case "han_tt":
                            int count = 0;
                            Int32.TryParse(values[0].ToString(), out count);

                            if (count == 1) readOnly = false;
                            break;

                        // A "90" in values[2] locks the field outright. Otherwise init mode opens
                        // it and a true values[1] re-locks it.
                        case "so_luong":
                        case "dvt":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                if (values[2].ToString().Trim() == "90")
                                    return true;

                                isInitMode = false;
                                bool.TryParse(values[0].ToString(), out isInitMode);
                                if (isInitMode)
                                    readOnly = false;

                                b = false;
                                bool.TryParse(values[1].ToString(), out b);
                                if (b)
                                    readOnly = true;
                            }
                            break;

                        // Same open-then-relock rule as the quantity columns, without the "90"
                        // code check.
                        case "dien_giaii":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                isInitMode = false;
                                bool.TryParse(values[0].ToString(), out isInitMode);
                                if (isInitMode)
                                    readOnly = false;

                                b = false;
                                bool.TryParse(values[1].ToString(), out b);
                                if (b)
                                    readOnly = true;
                            }
                            break;

                        // values[3] carries the "90" code, values[1] the init-mode flag and
                        // values[2] the lock flag. The only way to get false (editable) is init
                        // mode true with the lock flag false.
                        case "gia_nt2":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue && values[2] != DependencyProperty.UnsetValue)
                            {
                                if (values[3].ToString().Trim() == "90")
                                    return true;

                                isInitMode = false;
                                b = false;

                                bool.TryParse(values[1].ToString(), out isInitMode);
                                if (!isInitMode)
                                    return true;
                                bool.TryParse(values[2].ToString(), out b);

                                if (isInitMode && !b)
                                    return false;
                                else
                                    return true;
                            }
                            break;

                        // Needs init mode (values[3]) and no lock (values[4]). Then the field
                        // opens when quantity values[0] or price values[1] is zero, or when
                        // values[2] is true. Example: quantity 5 with price 0 is editable;
                        // quantity 5, price 10 and flag false is locked.
                        case "tien_nt2":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue && values[2] != DependencyProperty.UnsetValue && values[3] != DependencyProperty.UnsetValue && values[4] != DependencyProperty.UnsetValue)
                            {
                                isInitMode = false;
                                bool.TryParse(values[3].ToString(), out isInitMode);
                                if (!isInitMode)
                                    return true;

                                b = false;
                                bool.TryParse(values[4].ToString(), out b);
                                if (b)
                                    return true;

                                decQ = 0;
                                decGia = 0;
                                ischeck = false;

                                bool.TryParse(values[2].ToString(), out ischeck);
                                decimal.TryParse(values[0].ToString(), out decQ);
                                decimal.TryParse(values[1].ToString(), out decGia);

                                if (decQ == 0 || decGia == 0 || ischeck)
                                    readOnly = false;
                            }
                            break;

                        // values[6] is the "90" code, values[3] init mode and values[5] the lock
                        // flag. The field then opens when price values[1] is zero, the voucher
                        // exchange rate is zero, or values[2] is true. Example: rate 23000 with
                        // price 0 is editable.
                        case "gia2":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue && values[2] != DependencyProperty.UnsetValue && values[3] != DependencyProperty.UnsetValue)
                            {
                                if (values[6].ToString().Trim() == "90")
                                    return true;

                                isInitMode = false;
                                b = false;

                                bool.TryParse(values[3].ToString(), out isInitMode);
                                if (!isInitMode)
                                    return true;
                                bool.TryParse(values[5].ToString(), out b);
                                if (b)
                                    return true;

                                decQ = 0;
                                decGia = 0;
                                _decTyGia = 0;
                                ischeck = false;

                                decimal.TryParse(values[0].ToString(), out decQ);
                                decimal.TryParse(values[1].ToString(), out decGia);
                                bool.TryParse(values[2].ToString(), out ischeck);
                                // The exchange rate comes from the "ty_gia" column of the first
                                // row of the first table's default view in DsTrans. That view must
                                // contain a row, or the indexer throws.
                                decimal.TryParse(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out _decTyGia);

                                if (decGia == 0 || _decTyGia == 0 || ischeck)
                                    readOnly = false;
                            }
                            break;

                        // values[4] true locks the field immediately. Otherwise it opens when
                        // values[0] is zero, the shared exchange rate is zero, or values[1] is
                        // true. Example: values[0] 3, rate 1 and values[1] false stays locked.
                        case "tien2":
                            decimal decQuantity = 0;
                            decimal decTyGia = 0;
                            ischeck = false;

                            bool.TryParse(values[1].ToString(), out ischeck);
                            bool.TryParse(values[4].ToString(), out IsVatAnInvoice);

                            decimal.TryParse(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out decTyGia);
                            decimal.TryParse(values[0].ToString(), out decQuantity);
                            
                            if (IsVatAnInvoice) return true;
                            
                            if (decQuantity == 0 || decTyGia == 0 || ischeck) readOnly = false;
                            else readOnly = true;
                            break;

                        // Init mode in values[0] opens the field, and a true values[1] re-locks it
                        // regardless.
                        case "tl_ck":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                isInitMode = false;
                                bool.TryParse(values[0].ToString(), out isInitMode);

                                if (isInitMode)
                                {
                                    readOnly = false;
                                }

                                isVatAuto = false;
                                bool.TryParse(values[1].ToString(), out isVatAuto);

                                if (isVatAuto)
                                {
                                    readOnly = true;
                                }

                            }
                            break;

                        // Locked when values[0] is null, unset, not a number or zero; only a
                        // non-zero number such as "12.5" makes the field editable.
                        case "tk_ck":
                            double dTkCk = 0;
                            if (values[0] != null)
                            {
                                if (values[0] != DependencyProperty.UnsetValue)
                                    return (!double.TryParse(values[0].ToString(), out dTkCk) || dTkCk == 0 ? true : false);
                                else
                                    return true;
                            }
                            else
                                return true;

                        // Not tied to init mode: a zero values[0] or a true values[1] opens the
                        // field, and a true values[2] then overrides both and locks it.
                        case "ck":
                            decimal decTyLeCk = 0;
                            bool TinhCk = false;
                            bool.TryParse(values[1].ToString(), out TinhCk);
                            decimal.TryParse(values[0].ToString(), out decTyLeCk);

                            if (decTyLeCk == 0 || TinhCk)
                            {
                                readOnly = false;
                            }

                            bool AutoTien = false;
                            bool.TryParse(values[2].ToString(), out AutoTien);

                            if (AutoTien)
                            {
                                readOnly = true;
                            }

                            break;

                        // A non-zero values[0] opens the field, and a true values[2] locks it
                        // again. The comparison is exact, so "0.00" counts as zero.
                        case "ck_nt":
                            decimal decCkNT = 0;
                            decimal.TryParse(values[0].ToString(), out decCkNT);
                            if (decCkNT != 0)
                            {
                                readOnly = false;
                            }

                            // AutoTien was declared in the "ck" case and is still in scope here,
                            // so it is reassigned rather than redeclared.
                            AutoTien = false;
                            bool.TryParse(values[2].ToString(), out AutoTien);

                            if (AutoTien)
                            {
                                readOnly = true;
                            }
                            break;

                        // A "90" in values[4] locks. Otherwise the field opens when the amount
                        // values[0] is zero or init mode (values[1]) is on, unless values[3] is
                        // true. Example: amount 100, init true, values[3] false is editable; with
                        // values[3] true it is locked.
                        case "thue_nt":
                            if (values[4].ToString().Trim() == "90")
                                return true;
                            decimal decThueNT = 0;

                            bool IsInitMode = false;
                            bool VatAuto = false;

                            bool.TryParse(values[1].ToString(), out IsInitMode);
                            decimal.TryParse(values[0].ToString(), out decThueNT);

                            bool.TryParse(values[3].ToString(), out VatAuto);

                            if ((decThueNT == 0 || IsInitMode) && !VatAuto)
                                readOnly = false;
                            break;

                        // && binds tighter than ||, so the condition reads: zero tax, or
                        // (values[1] and init mode values[2] both true), and in either case
                        // values[4] must be false. Example: tax 50, values[1] true, values[2]
                        // false stays locked.
                        case "thue":
                            if (values[5].ToString().Trim() == "90")
                                return true;
                            decimal decThue = 0;
                            IsInitMode = false;

                            ischeck = false;

                            bool.TryParse(values[1].ToString(), out ischeck);
                            bool.TryParse(values[2].ToString(), out IsInitMode);

                            decimal.TryParse(values[0].ToString(), out decThue);

                            VatAuto = false;
                            bool.TryParse(values[4].ToString(), out VatAuto);

                            if ((decThue == 0 || ischeck && IsInitMode != false) && !VatAuto)
                                readOnly = false;
                            break;

                        // The starting value of 1 is overwritten by TryParse, which sets 0 on
                        // failure. Unparsable values[2] therefore counts as 0 and opens the field,
                        // just like a true values[0].
                        case "tk_thue_i":
                            if (values[3].ToString().Trim() == "90")
                                return true;
                            bool IsVat = false;
                            i = 1;

                            bool.TryParse(values[0].ToString(), out IsVat);

                            Int32.TryParse(values[2].ToString(), out i);

                            if (IsVat || i == 0)
                                readOnly = false;
                            break;

                        // Apart from the "90" code, the read-only flag is simply the negation of
                        // values[0].
                        case "ma_thue_i":
                            if (values[1].ToString().Trim() == "90")
                                return true;
                            bool isvat = false;
                            bool.TryParse(values[0].ToString(), out isvat);

                            return (!isvat);

                        case "so_hdb":
                            bool bPrice = false;
                            bool.TryParse(values[0].ToString(), out bPrice);
                            if (bPrice)
                                readOnly = false;

                            bool bHangMuaTraLai = false;
                            bool.TryParse(values[1].ToString(), out bHangMuaTraLai);
                            if (bHangMuaTraLai)
                                readOnly = true;

                            readOnly = true;
                            break;

                        case "ngay_hdb":
                            bPrice = false;
                            bool.TryParse(values[0].ToString(), out bPrice);
                            if (bPrice)
                                readOnly = false;
                            bHangMuaTraLai = false;
                            bool.TryParse(values[1].ToString(), out bHangMuaTraLai);
                            if (bHangMuaTraLai)
                                readOnly = true;

                            readOnly = true;
                            break;

                        // values[1] true locks. Otherwise the field is editable only when
                        // values[2], trimmed, is "51"; an unset values[2] is treated as empty text
                        // and stays locked.
                        case "so_khung":
                        case "so_may":
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                b = false;
                                bool.TryParse(values[1].ToString(), out b);
                                if (b)
                                    return true;

                                string code = values[2].ToString().Trim();
                                if (values[2] == DependencyProperty.UnsetValue)
                                    code = "";
                                return code != "51";
                            }
                            break;

                        // Same rule as the frame and engine columns, keyed on the code "52".
                        case "bien_kiem_soat_ptvc":
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                b = false;
                                bool.TryParse(values[1].ToString(), out b);
                                if (b)
                                    return true;

                                string code = values[2].ToString().Trim();
                                if (values[2] == DependencyProperty.UnsetValue)
                                    code = "";
                                return code != "52";
                            }
                            break;

                        // The four sender columns share one rule keyed on the code "53".
                        case "ten_nguoi_gui_hang":
                        case "dc_nguoi_gui_hang":
                        case "mst_nguoi_gui_hang":
                        case "sodd_nguoi_gui_hang":
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                b = false;
                                bool.TryParse(values[1].ToString(), out b);
                                if (b)
                                    return true;

                                string code = values[2].ToString().Trim();
                                if (values[2] == DependencyProperty.UnsetValue)
                                    code = "";
                                return code != "53";
                            }
                            break;
                    }
                    break;
            }

            // Cases that break out, rather than return, end here with the flag their checks left
            // behind.
            return readOnly;
        }

        /// <summary>
        /// Throws, so this converter only works in bindings that never write back to the source.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    /// <summary>
    /// Converts a value to true when its text is empty or whitespace.
    /// </summary>
    class StringEmpty : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The Trim call makes whitespace-only text count as empty; ToString is called
            // directly, so the bound value must not be null.
            return string.IsNullOrEmpty(value.ToString().Trim());
        }

        /// <summary>
        /// Throws, so StringEmpty can only serve bindings that run from source to target.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Converts a value by passing its trimmed text to StartUp.IsTkKt and returning that call's
    /// result unchanged.
    /// </summary>
    class TaiKhoanKhuTrung : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return StartUp.IsTkKt(value.ToString().Trim());
        }

        /// <summary>
        /// Throws, so TaiKhoanKhuTrung is limited to source-to-target bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
