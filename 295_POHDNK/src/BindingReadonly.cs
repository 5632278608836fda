/*
 * Decides, for a WPF multi-binding, whether a field in the master ("PH"), detail ("CT") or cost
 * ("CP") section gets true or false. The ConverterParameter carries "section;column", and the
 * order and meaning of the values array differ for each column. Outside edit mode, as set by
 * FrmPoctpna.IsInEditMode, every field gets true. Several detail and cost cases read the exchange
 * rate from the first row of StartUpTrans.DsTrans.Tables[0]'s default view. Many cases defer to
 * StartUp.IsReadOnlyByType with a type value taken from the bindings, and anything unmatched falls
 * through to true.
 */
using POHDNK;
using SmVoucherLib;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace POHDNK
{
    public class BindingReadonly : IMultiValueConverter
    {
        /// <summary>
        /// Returns a boxed bool, and any path that doesn't end in an explicit return false yields
        /// true. A new column therefore needs a case that returns false under its own conditions.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {

            // When IsInEditMode is null or false, or values is null, control skips straight to the
            // final return true.
            if (FrmPoctpna.IsInEditMode.HasValue && FrmPoctpna.IsInEditMode.Value)
                if (values != null)
                {
                    // parameter must be non-null and, for every section handled below, hold at
                    // least two ';'-separated parts, such as "CT;gia_nt0". The whole string is
                    // trimmed, but the parts are not.
                    string[] strParameters = parameter.ToString().Trim().Split(';');

                    // Only the section part is upper-cased, so the column names below are compared
                    // case-sensitively.
                    switch (strParameters[0].ToUpper())
                    {
                        #region Master
                        case "PH":
                            {
                                bool InEdit = false;
                                bool.TryParse(values[0].ToString(), out InEdit);
                                // For both columns the result is false only when values[0] parses
                                // as true and the matching StartUpTrans setting equals "1". Any
                                // other PH column breaks out to true.
                                switch (strParameters[1])
                                {
                                    case "ong_ba":

                                        if (InEdit && StartUpTrans.M_ong_ba.Equals("1"))
                                        {
                                            return false;
                                        }
                                        return true;

                                    case "ngay_lct":
                                        if (InEdit && StartUpTrans.M_ngay_lct.Equals("1"))
                                        {
                                            return false;
                                        }
                                        return true;
                                }

                            }
                            break;
                        #endregion
                        #region Detail
                        case "CT":
                            {
                                string strcol = strParameters[1];
                                switch (strcol)
                                {
                                    case "gia_nt0":
                                        {
                                            // values[2] carries the type passed to
                                            // IsReadOnlyByType, and a true answer skips the price
                                            // check.
                                            if (StartUp.IsReadOnlyByType(strcol, values[2].ToString().Trim()))
                                                return true;

                                            decimal gia_nt0 = 0;
                                            // "12.5" gives false, while "0", empty or non-numeric
                                            // text parse to 0 and give true.
                                            decimal.TryParse(values[0].ToString(), out gia_nt0);
                                            if (gia_nt0 != 0)
                                                return false;
                                            else return true;
                                        }

                                    case "tien_nt0":
                                        {
                                            // Here the type sits in values[3], values[0] is the
                                            // amount, values[1] the rate and values[2] a bool
                                            // flag.
                                            if (StartUp.IsReadOnlyByType(strcol, values[3].ToString().Trim()))
                                                return true;

                                            decimal tien_nt0 = 0;
                                            decimal ty_gia = 0;
                                            bool IsEditting = false;
                                            bool.TryParse(values[2].ToString(), out IsEditting);
                                            decimal.TryParse(values[0].ToString(), out tien_nt0);
                                            decimal.TryParse(values[1].ToString(), out ty_gia);
                                            // For example, amount 100 with rate 0 gives product 0
                                            // and so false, while amount 100 with rate 23000 and
                                            // the flag false gives true.
                                            if (tien_nt0 == 0 || tien_nt0 * ty_gia == 0 || IsEditting)
                                                return false;
                                            else return true;
                                        }

                                    case "db":
                                    case "nk":
                                        {
                                            if (StartUp.IsReadOnlyByType(strcol, values[2].ToString().Trim()))
                                                return true;

                                            decimal tien_nt = 0, tyGia = 0;
                                            bool IsEditting2 = false;
                                            decimal.TryParse(values[0].ToString(), out tien_nt);
                                            bool.TryParse(values[1].ToString(), out IsEditting2);
                                            // The rate comes from the first row of
                                            // DsTrans.Tables[0]'s default view, so that view must
                                            // have a row. Text that won't parse leaves the rate at
                                            // 0, which makes the result false.
                                            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out tyGia);
                                            if (tien_nt * tyGia == 0 || IsEditting2)
                                                return false;
                                            else
                                                return true;
                                        }

                                    case "thue":
                                        {
                                            if (StartUp.IsReadOnlyByType(strcol, values[3].ToString().Trim()))
                                                return true;

                                            decimal tien_thue = 0, thue_suat = 0;
                                            bool See_Tien = false;

                                            decimal.TryParse(values[0].ToString(), out tien_thue);
                                            decimal.TryParse(values[1].ToString(), out thue_suat);
                                            bool.TryParse(values[2].ToString(), out See_Tien);

                                            // Tax amount 1000 at rate 10 gives 1000 * 0.1 = 100,
                                            // so the result is true unless See_Tien is set. A zero
                                            // rate or a zero tax amount gives false.
                                            if (See_Tien || tien_thue * (thue_suat / 100) == 0)
                                                return false;
                                            else return true;
                                        }

                                    case "gia0":
                                        {
                                            if (StartUp.IsReadOnlyByType(strcol, values[3].ToString().Trim()))
                                                return true;
                                            decimal gia_nt0 = 0, ty_gia = 0;
                                            decimal gia = 0;
                                            bool Ton_command = false;
                                            decimal.TryParse(values[0].ToString(), out gia_nt0);
                                            decimal.TryParse(values[1].ToString(), out ty_gia);
                                            // gia holds the header row's ty_gia and is multiplied
                                            // with values[1].
                                            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out gia);
                                            bool.TryParse(values[2].ToString(), out Ton_command);

                                            // A zero gia_nt0 yields true here. gia_nt0 50 with
                                            // values[1] at 0 gives product 0 and so false, while
                                            // gia_nt0 50 with both rates nonzero and Ton_command
                                            // false gives true.
                                            if (gia_nt0 != 0 && (ty_gia * gia == 0 || Ton_command))
                                                return false;
                                            else
                                                return true;
                                        }

                                    case "tien0":
                                        {
                                            if (StartUp.IsReadOnlyByType(strcol, values[2].ToString().Trim()))
                                                return true;

                                            decimal tien_nt = 0, tyGia_on = 0;
                                            bool ton_tien_on = false;
                                            decimal.TryParse(values[0].ToString(), out tien_nt);
                                            bool.TryParse(values[1].ToString(), out ton_tien_on);
                                            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out tyGia_on);
                                            // This is the same test and value layout as db/nk,
                                            // with the type checked for tien0.
                                            if (ton_tien_on || tien_nt * tyGia_on == 0)
                                                return false;
                                            else
                                                return true;
                                        }


                                    case "2DVT":
                                        {
                                            // If either of the first two bindings hasn't produced
                                            // a value yet, the case breaks out to true.
                                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                                            {
                                                bool IsEdit = false;
                                                bool.TryParse(values[0].ToString(), out IsEdit);
                                                bool isShow = false;
                                                bool.TryParse(values[1].ToString(), out isShow);

                                                // values[0] false, or IsReadOnlyByType true for
                                                // values[2], gives true before the remaining values
                                                // are read.
                                                if (!IsEdit || StartUp.IsReadOnlyByType(strcol, values[2].ToString().Trim()))
                                                    return true;
                                                string strma_vt = values[3].ToString().Trim();
                                                string structtt_nv = values[4].ToString().Trim();

                                                // The result is false only when values[1] parses as
                                                // true and values[4] is non-empty after trimming.
                                                // Otherwise the break below leads to true.
                                                if (isShow && structtt_nv != "")

                                                    return false;
                                            }
                                        }
                                        break;
                                    #region"hien thi dien giai so thue va thue suat"
                                    case "ten_vt":
                                        // An unset values[0] breaks out to true.
                                        if (values[0] != DependencyProperty.UnsetValue)
                                        {
                                            bool Use_Ts_Dg = false;
                                            bool.TryParse(values[0].ToString(), out Use_Ts_Dg);
                                            if (!Use_Ts_Dg)
                                                return true;

                                            string ma_vt = values[1].ToString().Trim();
                                            string colmn = values[2].ToString().Trim();
                                            // With the flag set, the result comes from
                                            // StartUp.IsReadOnlyItemName on the trimmed values[1]
                                            // and values[2].
                                            return StartUp.IsReadOnlyItemName(ma_vt, colmn);


                                        }
                                        break;
                                    #endregion

                                    #region"hien thi dien giai so luong and loai tien hang"
                                    case "so_luong":
                                        {
                                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                                            {
                                                bool Use_Loaithue_Dg = false;
                                                bool.TryParse(values[0].ToString(), out Use_Loaithue_Dg);
                                                // The result comes from IsReadOnlyByType with the
                                                // trimmed values[1], and unset inputs break to true.
                                                return StartUp.IsReadOnlyByType(strcol, values[1].ToString().Trim());
                                            }
                                        }
                                        break;
                                    case "ts_nk":
                                    case "ts_db":
                                    case "han_gh_i":
                                    case "thue_nt":
                                    case "nk_nt":
                                    case "db_nt":
                                        // These six columns share one rule: an unset values[0] or
                                        // a false flag gives true, and otherwise IsReadOnlyByType
                                        // decides using values[1].
                                        if (values[0] != DependencyProperty.UnsetValue)
                                        {
                                            bool Use_Hanthanhtoan_Dg = false;
                                            bool.TryParse(values[0].ToString(), out Use_Hanthanhtoan_Dg);
                                            if (!Use_Hanthanhtoan_Dg)
                                                return true;
                                            return StartUp.IsReadOnlyByType(strcol, values[1].ToString().Trim());
                                        }
                                        break;
                                    case "ma_thue":
                                    case "ma_kho_i":

                                        // If either of the first two values is unset, the break
                                        // leads to true.
                                        if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                                        {
                                            bool isShow = false;
                                            bool.TryParse(values[0].ToString(), out isShow);
                                            if (!isShow)
                                                return true;
                                            if (StartUp.IsReadOnlyByType(strcol, values[1].ToString().Trim())) return true;
                                            string strMa_vt = "";
                                            if (values[2] != DependencyProperty.UnsetValue) strMa_vt = values[2].ToString().Trim();
                                            // An unset values[2] leaves the empty string, which
                                            // makes the result false. Only the exact text "1"
                                            // gives true.
                                            return strMa_vt == "1";


                                        }
                                        else break;
                                    #endregion
                                }
                            }
                            break;
                        // Only the tien column is handled in the cost section, and other columns
                        // break out to true.
                        case "CP":
                            {
                                string strcol = strParameters[1];
                                switch (strcol)
                                {
                                    case "tien":

                                        // The rate test runs only when both values[0] and
                                        // values[1] are set.
                                        if (!values[0].Equals(DependencyProperty.UnsetValue) && !values[1].Equals(DependencyProperty.UnsetValue))
                                        {
                                            double tien_nt = values[0].Equals(DBNull.Value) ? 0 : System.Convert.ToDouble(values[0]);
                                            // A DBNull ty_gia leaves the rate at 1.0, so the test
                                            // then depends on the amount alone. An amount of 0
                                            // gives false, while 200 at rate 1.0 moves on to the
                                            // flag check.
                                            double tyGia = 1.0;
                                            if (!StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].Equals(DBNull.Value))
                                            {
                                                tyGia = System.Convert.ToDouble(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"]);
                                            }
                                            if (tien_nt * tyGia == 0) return false;
                                        }
                                        if (!values[2].Equals(DependencyProperty.UnsetValue))
                                        {
                                            // The direct cast needs a boxed bool, and null or any
                                            // other type throws.
                                            bool Ton = (bool)values[2];
                                            if (Ton) return false;
                                        }
                                        return true;
                                }

                                #endregion

                            }
                            break;

                    }
                }

            // This is reached outside edit mode, for null values, for unknown sections or columns,
            // and after every case that breaks.
            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Any binding that writes back through this converter throws, so it fits only one-way
            // bindings.
            throw new NotImplementedException();
        }
    }
}
