/*
 * A filter dialog collects a voucher code, an optional date range, a ma_qs code and an invoice
 * number, then opens a FrmView list with a SQL WHERE fragment built from those inputs and the
 * current transaction's customer. After the list closes, its isOk and dsHdm are copied back and
 * the dialog closes too. The file also holds WPF converters. BindingReadonly and BindingReadonlyCT
 * turn bound values and the static FrmArcthd1.IsInEditMode into a true or false flag for the field
 * named in the converter parameter. StringEmpty reports blank text, and FilterBySoHDBConverter
 * produces a lookup filter string.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.Diagnostics;
using JalroTra;
using SmVoucherLib;


namespace ARCTHD4
{
    /// <summary>
    /// Interaction logic for FrmArcthd1Hdb.xaml
    /// </summary>
    public partial class FrmArcthd1Hdb : JalroTra.Form
    {
        /// <summary>
        /// Created only after all checks on OK pass; it is the list dialog whose results are copied
        /// into dsHdm and isOk.
        /// </summary>
        public FrmView frm;
        /// <summary>
        /// Assigned only from frm after its dialog returns, so it stays null when the user cancels
        /// or presses Escape.
        /// </summary>
        public DataSet dsHdm;
        /// <summary>
        /// Read by the caller after this dialog closes: it is true only when FrmView reported
        /// success, and Cancel or Escape force it to false.
        /// </summary>
        public bool isOk = false;

        public FrmArcthd1Hdb()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus starts in the voucher-code box because it is the one field OK refuses to leave
            // blank.
            txtMaCt.IsFocus = true;
        }

        /// <summary>
        /// Checks run in a fixed order: start date, end date, then voucher code. The first failure
        /// shows a message, moves focus to that box and leaves the dialog open. Blank date text
        /// skips its check, and only when every check passes is the list opened.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtNgay_ct_old.Text.Trim()))
                try
                {
                    // The parsed value is discarded; the call only serves to throw on text that is
                    // not a date, such as "abc", which lands in the catch.
                    Convert.ToDateTime(txtNgay_ct_old.Text);
                }
                catch
                {
                    ExMessageBox.Show(825, "Ngày bắt đầu không hợp lệ!",MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct_old.Focus();
                    return;
                }
            // Same test as the start date, for the end-date box.
            if (!string.IsNullOrEmpty(txtNgay_ct_new.Text.Trim()))
                try
                {
                    Convert.ToDateTime(txtNgay_ct_new.Text);
                }
                catch
                {
                    ExMessageBox.Show(830, "Ngày kết thúc không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct_new.Focus();
                    return;
                }
            if (string.IsNullOrEmpty(txtMaCt.Text.Trim()))
            {
                ExMessageBox.Show(1940, "Chưa vào mã chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaCt.IsFocus = true;
            }
            else if (!txtMaCt.CheckLostFocus())
            {
                ExMessageBox.Show(1945, "Mã chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaCt.IsFocus = true;
            }
            else
            {
                // The list gets the built filter and the trimmed code; its title is ten_ct from
                // the lookup row when M_LAN is exactly "V", else ten_ct2, passed through Cat_Dau.
                frm = new FrmView(GetFilter(),txtMaCt.Text.Trim());
                frm.Title = LorlaNor.SysFunc.Cat_Dau((StartUpTrans.M_LAN.Equals("V")) ? txtMaCt.RowResult["ten_ct"].ToString().Trim() : txtMaCt.RowResult["ten_ct2"].ToString().Trim());
                frm.LanguageID = "ARCTHD4_Listhdb";
                frm.ShowDialog();
                // ShowDialog blocks until the list closes, so its isOk and dsHdm are final here
                // and are handed straight to this dialog's caller.
                this.isOk = frm.isOk;
                this.dsHdm = frm.dsHdm;
                Close();

            }
        }
        

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            // Clearing isOk tells the caller to ignore the result; dsHdm is never set on this
            // path.
            isOk = false;
            Close();
        }

        private void Form_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Escape is handled; it behaves exactly like Cancel, and any other key is
            // ignored.
            if (e.Key != Key.Escape) return;
            isOk = false;
            Close();
        }

        /// <summary>
        /// Builds a WHERE fragment. It starts with "1=1" so that every clause, optional or not, can
        /// be appended with AND. Example: code HD1 and invoice 12 with no dates give "1=1 AND ma_ct
        /// LIKE '%HD1%' AND ma_kh = '&lt;customer&gt;' AND so_ct LIKE '%12%' and
        /// tinh_trang_hddt != 9".
        /// </summary>
        string GetFilter()
        {
            int soctLength = JalroTra.StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            string filter = "1=1";
            // Dates are written as eight-digit yyyyMMdd strings, year first, so comparing them as
            // text follows date order; a box left at default(DateTime) adds no bound.
            if (txtNgay_ct_old.dValue != default(DateTime)) filter += @" AND ngay_ct >= " + "'" + string.Format("{0:yyyyMMdd}", txtNgay_ct_old.dValue) + "'"; ;
            if (txtNgay_ct_new.dValue != default(DateTime)) filter += @" AND ngay_ct <= " + "'" + string.Format("{0:yyyyMMdd}", txtNgay_ct_new.dValue) + "'"; ;
            // Each single quote in user text is doubled so the text stays inside its SQL literal,
            // and the % on both sides makes LIKE match the text anywhere in ma_ct.
            if (!string.IsNullOrEmpty(txtMaCt.Text.Trim())) filter += @" AND ma_ct LIKE '%" + txtMaCt.Text.Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMa_qs.Text.Trim())) filter += @" AND ma_qs LIKE '%" + txtMa_qs.Text.Replace("'", "''") + "%'";
            // The customer comes from the first row of the first table of the current transaction.
            // A blank code gives LIKE '%%', which matches any non-null ma_kh, so the list is then
            // not narrowed by customer.
            string ma_kh = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Replace("'", "''");
            filter += ma_kh == string.Empty ? @" AND ma_kh LIKE '%%'" : @" AND ma_kh = '" + ma_kh + "'";
            if (!string.IsNullOrEmpty(txtSo_ct.Text.Trim())) filter += @" AND so_ct LIKE '%" + txtSo_ct.Text.Replace("'", "''")  + "%'";
            // Rows with tinh_trang_hddt equal to 9 are excluded whatever the user enters.
            filter += " and tinh_trang_hddt != 9";
            return filter;
        }

        /// <summary>
        /// With text in the box, the label shows ten_qs (M_LAN "V") or ten_qs2 from the lookup row,
        /// or is cleared if no row matched; an empty box leaves the label as it was.
        /// </summary>
        private void txtma_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMa_qs.Text))
            {
                if (txtMa_qs.RowResult != null)
                    lblten_qs.Text = (StartUpTrans.M_LAN.Equals("V")) ? txtMa_qs.RowResult["ten_qs"].ToString() : txtMa_qs.RowResult["ten_qs2"].ToString();
                else lblten_qs.Text = string.Empty;
            }
        }

        private void txtMaCt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The name is cleared first so no stale name remains when the lookup found no row;
            // unlike the ma_qs handler, the language test here ignores case.
            tblTenCt.Text = "";
            if (txtMaCt.RowResult != null)
            {
                if (StartUpTrans.M_LAN.ToUpper().Equals("V"))
                    tblTenCt.Text = txtMaCt.RowResult["ten_ct"].ToString();
                else
                    tblTenCt.Text = txtMaCt.RowResult["ten_ct2"].ToString();
            }
        }
        
    }

    /// <summary>
    /// A multi-binding converter whose parameter is "section;field", with section PH or CT. It
    /// starts from true and only changes its answer while FrmArcthd1.IsInEditMode is true. The
    /// meaning and order of values differ for each field.
    /// </summary>
    class BindingReadonly : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool retval = true;
            string[] parameters = parameter.ToString().Split(';');
            // A parameter without a ';' returns true, as does a null or false edit mode just
            // below.
            if (parameters.Length < 2) return true;

            if (FrmArcthd1.IsInEditMode == null) return retval;
            if (FrmArcthd1.IsInEditMode.Value == false) return retval;
            switch (parameters[0])
            {
                case "PH":
                    switch (parameters[1])
                    {
                            // ong_ba gives false when visible and vattu are both true, but a true
                            // an_gia always restores true. For example, (true, false, true) gives
                            // false and (true, true, true) gives true. An unset values[0] keeps
                            // true.
                            case "ong_ba":
                            if (!values[0].Equals(DependencyProperty.UnsetValue))
                            {
                                bool visible = false, an_gia = false, vattu = false;
                                bool.TryParse(values[0].ToString(), out visible);
                                bool.TryParse(values[1].ToString(), out an_gia);
                                bool.TryParse(values[2].ToString(), out vattu);
                                if (visible && vattu)
                                {
                                    retval = false;
                                }
                                if (an_gia)
                                {
                                    retval = true;
                                }
                            }
                                break;
                            // ngay_lct gives false only when visible parses as true and the option
                            // StartUpTrans.M_ngay_lct is the text "1".
                            case "ngay_lct":
                                if (!values[0].Equals(DependencyProperty.UnsetValue))
                                {
                                    bool visible = false;
                                    bool.TryParse(values[0].ToString(), out visible);
                                    if (visible && StartUpTrans.M_ngay_lct.Equals("1"))
                                    {
                                        retval = false;
                                    }
                                }
                                break;
                        // sd_hddt_yn with visible true gives false only while hd_dtu parses to 0.
                        // Text that is not a number also becomes 0, so "0" or "x" give false and
                        // "2" gives true.
                        case "sd_hddt_yn":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                bool visible = false;
                                int hd_dtu = 0;
                                bool.TryParse(values[0].ToString(), out visible);
                                int.TryParse(values[1].ToString(), out hd_dtu);
                                if (visible)
                                {
                                    retval = false;
                                    if (!hd_dtu.Equals(0))
                                    {
                                        retval = true;
                                    }
                                }
                            }
                            break;
                        // xu_ly_hddt gives false only for an_hdon true, xu_ly_hd equal to 1 and
                        // bit1 false; every other combination gives true.
                        case "xu_ly_hddt":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue && values[2] != DependencyProperty.UnsetValue)
                            {
                                bool an_hdon = false,bit1=false;
                                int xu_ly_hd = 0, hd_dtu = 0;
                                bool.TryParse(values[0].ToString(), out an_hdon);
                                bool.TryParse(values[1].ToString(), out bit1);
                                int.TryParse(values[2].ToString(), out xu_ly_hd);
                                retval = true;
                                if (an_hdon && xu_ly_hd == 1 && bit1 == false)
                                    retval = false;

                            }
                            break;
                        // This case returns directly. It gives true when visible1 (values[1]) is
                        // not true. Otherwise it gives false when tc_hd_dtu (values[2]) is blank,
                        // when values[0] is "1", or when tc_hd_dtu is anything but "1". The result
                        // is true only when values[0] is not "1" and tc_hd_dtu is exactly "1".
                        case "tk_thue_no_IsReadOnly":
                                bool visible1 = false;
                                if (!values[1].Equals(DependencyProperty.UnsetValue))
                                    bool.TryParse(values[1].ToString(), out visible1);

                                string result1 = "";
                                string tc_hd_dtu = "";
                                if (values[0] != DependencyProperty.UnsetValue && values[0] != null)
                                    result1 = values[0].ToString();
                                if (values[2] != DependencyProperty.UnsetValue && values[2] != null)
                                    tc_hd_dtu = values[2].ToString();

                                if (!visible1) return true;

                                if (tc_hd_dtu.Trim() == "") return false;
                                if (result1 == "1") return false;
                                if (tc_hd_dtu != "1") return false;
                                return true;
                        // ht_tt, so_bk and ngay_bk share one rule. With vattu true, the result is
                        // false only if visible and chitien are both true; with vattu false, it is
                        // false whenever visible is true. An unset values[0] or values[1] falls
                        // through to break and gives true.
                        case "ht_tt":

                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                bool visible = false;
                                bool vattu = false, chitien = false;
                                bool.TryParse(values[0].ToString(), out visible);
                                bool.TryParse(values[1].ToString(), out vattu);
                                bool.TryParse(values[2].ToString(), out chitien);
                                retval = true;
                                if (vattu)
                                {
                                    if (visible && chitien)
                                    {
                                        retval = false;
                                    }
                                }
                                else
                                {
                                    if (visible)
                                    {
                                        retval = false;
                                    }
                                }
                                return retval;
                            }
                            break;
                        // Same rule and value order as ht_tt.
                        case "so_bk":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                bool visible = false;
                                bool vattu = false, chitien = false;
                                bool.TryParse(values[0].ToString(), out visible);
                                bool.TryParse(values[1].ToString(), out vattu);
                                bool.TryParse(values[2].ToString(), out chitien);
                                retval = true;
                                if (vattu)
                                {
                                    if (visible && chitien)
                                    {
                                        retval = false;
                                    }
                                }
                                else
                                {
                                    if (visible)
                                    {
                                        retval = false;
                                    }
                                }
                                return retval;
                            }
                            break;
                        // Same rule and value order as ht_tt.
                        case "ngay_bk":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                bool visible = false;
                                bool vattu = false, chitien = false;
                                bool.TryParse(values[0].ToString(), out visible);
                                bool.TryParse(values[1].ToString(), out vattu);
                                bool.TryParse(values[2].ToString(), out chitien);
                                retval = true;
                                if (vattu)
                                {
                                    if (visible && chitien)
                                    {
                                        retval = false;
                                    }
                                }
                                else
                                {
                                    if (visible)
                                    {
                                        retval = false;
                                    }
                                }
                                return retval;
                            }
                            break;
                    }
                    break;

                case "CT":
                    switch (parameters[1])
                    {
                        // These five fields give false only when values[0] parses as the integer
                        // 1; text like "1.0" or "true" parses as 0 and keeps true.
                        case "ma_kh_i":
                        case "ngay_ct0":
                        case "so_ct0":
                        case "so_seri0":
                        case "han_tt":
                            int b = 0;
                            int.TryParse(values[0].ToString(), out b);
                            if (b == 1)
                                retval = false;
                            break;
                        // For so_luong, dvt and gia_nt2, vattu true gives false, visible true
                        // turns it back to true, and a values[2] of "90" returns true regardless
                        // of both.
                        case "so_luong":
                		case "dvt":
                		case "gia_nt2":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                            {
                                bool vattu = false, visible = false;
                                bool.TryParse(values[0].ToString(), out vattu);
                                bool.TryParse(values[1].ToString(), out visible);
                                if (vattu) retval = false;
                                if (visible) retval = true;

                                if (values[2].ToString().Trim() == "90")
                                    return true;
                            }
                            break;
                        // gia2 returns true at once when values[6] is "90". Otherwise, with vattu
                        // (values[3]) true and a non-zero values[0], it gives false when values[1]
                        // times the transaction's ty_gia is zero or values[2] is true. A true
                        // visible (values[5]) then forces true. For example, values[0]=5 and
                        // values[1]=0 gives 0 times the rate, so false unless visible.
                        case "gia2":
                            if (values[0]!= DependencyProperty.UnsetValue && values[1]!= DependencyProperty.UnsetValue &&
                                values[2]!= DependencyProperty.UnsetValue && values[3]!= DependencyProperty.UnsetValue && values[5] != DependencyProperty.UnsetValue)
                            {
                                if (values[6].ToString().Trim() == "90") return true;
                                bool vattu = false, visible = false;
                                bool.TryParse(values[3].ToString(), out vattu);
                                bool.TryParse(values[5].ToString(), out visible);
                                if (vattu)
                                {
                                    decimal val1 = 0, val2 = 0,val3 = 0;
                                    bool val4 = false;
                                    decimal.TryParse(values[0].ToString(), out val1);
                                    decimal.TryParse(values[1].ToString(), out val2);
                                    bool.TryParse(values[2].ToString(), out val4);
                                    // The rate is read from the first row of the current
                                    // transaction on each conversion; text that does not parse
                                    // becomes 0 and makes the product zero.
                                    decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out val3);
                                    if (val1 != 0)
                                        if (val2 * val3 == 0 || val4) retval = false;
                                }
                                if (visible) retval = true;
                            }
                            break;
                        // With vattu (values[3]) true, tien_nt2 gives false when values[0] is
                        // zero, when values[0] times values[1] is zero, or when values[2] is true;
                        // a true visible (values[4]) then forces true.
                        case "tien_nt2":
                            if (values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue &&
                                values[2] != DependencyProperty.UnsetValue && values[3] != DependencyProperty.UnsetValue &&
                                values[4] != DependencyProperty.UnsetValue)
                            {
                                bool visible = false;
                                bool vattu = false;
                                bool.TryParse(values[3].ToString(), out vattu);
                                bool.TryParse(values[4].ToString(), out visible);
                                if (vattu)
                                {
                                    decimal val1 = 0, val2  = 0;
                                    bool val3 = false;
                                    bool.TryParse(values[2].ToString(), out val3);
                                    decimal.TryParse(values[0].ToString(), out val1);
                                    decimal.TryParse(values[1].ToString(), out val2);
                                    if (val1 == 0 || val1 * val2 == 0 || val3) retval = false;
                                    
                                }
                                if (visible) retval = true;
                            }
                            break;
                        // There are no unset checks here; a value that fails to parse counts as 0
                        // or false. tien2 gives false when values[0] times ty_gia is zero or
                        // values[1] is true, then a true values[4] forces true.
                        case "tien2":
                            decimal val_1 = 0;
                            decimal val_3 = 0;
                            bool isVisible = false;
                            bool.TryParse(values[4].ToString(), out isVisible);
                            bool val_2 = false;
                            bool.TryParse(values[1].ToString(), out val_2);
                            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out val_3);
                            decimal.TryParse(values[0].ToString(), out val_1);
                            if (val_1 * val_3 == 0 || val_2) retval = false;
                            if (isVisible) retval = true;
                            break;
                        // ma_kh2 compares numerically, so both "1" and "1.00" give false.
                        case "ma_kh2": 
                            decimal val3_1 = 0;
                            decimal.TryParse(values[0].ToString(), out val3_1);
                            if (val3_1 == 1) retval = false;
                                
                            break;
                        // tk_thue_i returns true for a values[2] of "90"; otherwise a true
                        // values[0] gives false.
                        case "tk_thue_i":
                            if (values[2].ToString().Trim()=="90")
                                    return true;
                            bool visible1 = false;
                            bool.TryParse(values[0].ToString(), out visible1);
                            if (visible1) retval = false;
                            break;
                        // Checked in order: values[1] "90" gives true, values[0] not true gives
                        // true, and values[2] true gives true. Only values[0] true with values[2]
                        // not true gives false.
                        case "ma_thue_i":
                            if (values[1].ToString().Trim() == "90") return true;
                            bool visible2 = false;
                            bool.TryParse(values[0].ToString(), out visible2);
                            if (!visible2) return true;
                            isVisible = false;
                            bool.TryParse(values[2].ToString(), out isVisible);
                            if (isVisible) return true;
                            return false;
                        // ck gives false when values[0] is zero or values[1] is true.
                        case "ck":
                            decimal val4_1 = 0;
                            bool val4_2 = false;
                            bool.TryParse(values[1].ToString(), out val4_2);
                            decimal.TryParse(values[0].ToString(), out val4_1);
                            if (val4_1 == 0 || val4_2) retval = false;
                            break;
                        // ck_nt applies the opposite test to ck: any non-zero values[0] gives
                        // false.
                        case "ck_nt":
                            decimal val5_1 = 0;
                            decimal.TryParse(values[0].ToString(), out val5_1);
                            if (val5_1 != 0) retval = false;

                            break;
                            
                        // thue_nt gives false when thue_nt is zero or hd_dtu is true, then
                        // IsReadOnly forces true. A thue_suat of "90" returns true; that test runs
                        // last but decides the result the same way.
                        case "thue_nt": //thue_nt,hd_dtu,tk_thue_i,IsReadOnly,thue_suat
                            decimal val6_1 = 0;
                            isVisible = false;
                            bool hd_dtu = false;
                            bool.TryParse(values[1].ToString(), out hd_dtu);
                            decimal.TryParse(values[0].ToString(), out val6_1);
                            
                            bool.TryParse(values[3].ToString(), out isVisible);
                            if (val6_1 == 0 || hd_dtu) retval = false;
                            if (isVisible) retval = true;

                            if (values[4].ToString().Trim()=="90")
                                    return true;
                            break;
                        // thue applies the same rule as thue_nt with the same value order, but
                        // tests values[4] for "90" first.
                        case "thue": 
                            if (values[4].ToString().Trim() == "90")
                                return true;  
                            decimal val7_1 = 0;
                            hd_dtu = false;
                            isVisible = false;
                            bool.TryParse(values[1].ToString(), out hd_dtu);
                            decimal.TryParse(values[0].ToString(), out val7_1);
                            bool.TryParse(values[3].ToString(), out isVisible);
                            if (val7_1 == 0 || hd_dtu) retval = false;
                            if (isVisible) retval = true;
                            break;

                        case "so_hdb":
                        case "ngay_hdb":
                            bool soHdb = false;
                            bool.TryParse(values[0].ToString(), out soHdb);
                            if (soHdb)
                                retval = false;
                            bool vat_tu = false;
                            bool.TryParse(values[1].ToString(), out vat_tu);
                            if (vat_tu) retval = true;
                            retval = true;
                            break;
                        // dien_giaii gives false when values[0] is true, unless values[1] is also
                        // true.
                        case "dien_giaii":
                            bool bind = false;
                            bool.TryParse(values[0].ToString(), out bind);
                            if (bind)
                                retval = false;
                            vat_tu = false;
                            bool.TryParse(values[1].ToString(), out vat_tu);
                            if (vat_tu) retval = true;
                            break;
                        // so_khung and so_may return true when hd_dtu (values[1]) is true, and
                        // otherwise true unless the trimmed values[2] is "51". bien_kiem_soat_ptvc
                        // tests "52" and the sender fields test "53". An unset values[0] breaks
                        // and gives true.
                        case "so_khung":
                            if(values[0] != DependencyProperty.UnsetValue)
                            {
                                hd_dtu = false;
                                bool.TryParse(values[1].ToString(), out hd_dtu);
                                if (hd_dtu) return true;
                                var tk_thue = values[2].ToString().Trim();
                                // An unset values[2] counts as blank, which never equals the code,
                                // so the result is true.
                                if (values[2] == DependencyProperty.UnsetValue) tk_thue = "";
                                return tk_thue != "51";
                            }                            
                            break;
                        case "so_may":
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                hd_dtu = false;
                                bool.TryParse(values[1].ToString(), out hd_dtu);
                                if (hd_dtu) return true;
                                var tk_thue = values[2].ToString().Trim();
                                if (values[2] == DependencyProperty.UnsetValue) tk_thue = "";
                                return tk_thue != "51";
                            }
                            break;
                        case "bien_kiem_soat_ptvc":
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                hd_dtu = false;
                                bool.TryParse(values[1].ToString(), out hd_dtu);
                                if (hd_dtu) return true;
                                var tk_thue = values[2].ToString().Trim();
                                if (values[2] == DependencyProperty.UnsetValue) tk_thue = "";
                                return tk_thue != "52";
                            }
                            break;
                        case "ten_nguoi_gui_hang":
                        case "dc_nguoi_gui_hang":
                        case "mst_nguoi_gui_hang":
                        case "sodd_nguoi_gui_hang":
                            if (values[0] != DependencyProperty.UnsetValue)
                            {
                                hd_dtu = false;
                                bool.TryParse(values[1].ToString(), out hd_dtu);
                                if (hd_dtu) return true;
                                var tk_thue = values[2].ToString().Trim();
                                if (values[2] == DependencyProperty.UnsetValue) tk_thue = "";
                                return tk_thue != "53";
                            }
                                
                            break;

                    }
                    break;
            }
            // Fields and sections with no matching case, and every case that breaks, return
            // retval, which stays true unless a case changed it.
            return retval;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way; any attempt to write back raises NotSupportedException.
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// A single-field variant whose parameter is one field name. Outside edit mode, for null
    /// values, or after any exception, it returns true; exceptions are passed to
    /// ErrorLog.CatchMessage.
    /// </summary>
    class BindingReadonlyCT : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (FrmArcthd1.IsInEditMode == null) return true;
                if (FrmArcthd1.IsInEditMode.Value == false) return true;

                if (values != null)
                {
                    Debug.WriteLine("BindingReadOnlyCT------------- " + parameter);
                    string p = parameter.ToString().Trim();

                    // tien gives false when values[0] times ty_gia is zero, with a DBNull rate
                    // treated as 1, or when values[2] is true; otherwise it gives true. For
                    // example, values[0]=0 gives false, while values[0]=3 with a null rate gives 3
                    // and goes on to test values[2].
                    if (p.Equals("tien"))
                    {
                        if (!values[0].Equals(DependencyProperty.UnsetValue)
                            && !values[1].Equals(DependencyProperty.UnsetValue))
                        {
                            double value1 = System.Convert.ToDouble(values[0]);
                            double value2 = 1;
                            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"] != DBNull.Value)
                                value2 = System.Convert.ToDouble(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"]);

                            if (value1 * value2 == 0) return false;
                        }
                        if (!values[2].Equals(DependencyProperty.UnsetValue))
                        {
                            // This is a direct cast, so a non-bool values[2] throws and ends in
                            // the catch, which returns true.
                            bool aBoolean = (bool) values[2];
                            if (aBoolean) return false;
                        }

                        return true;
                    }

                    // ma_kh2 compares the trimmed text with "1", so "1" gives false and "1.00"
                    // gives true, unlike the numeric test in BindingReadonly.
                    if (p.Equals("ma_kh2"))
                    {
                        if (values[0] != null)
                            return values[0].ToString().Trim().Equals("1") ? false : true;
                    }
                    else if (p.Equals("tk_ck"))
                    {
                        // tk_ck gives false for any non-zero number; text double.Parse cannot read
                        // throws and ends in the catch, returning true.
                        if (values[0] != null && values[0] != DependencyProperty.UnsetValue)
                            return double.Parse((values[0].ToString())) != 0 ? false : true;
                    }
                    Debug.WriteLine("BindingReadOnlyCT------------- " + parameter + "-----------------");
                    // Other parameters, and ma_kh2 or tk_ck with a null or unset value, end here
                    // with false, the opposite default to BindingReadonly.
                    return false;
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            return true;

        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }

      
    }

    /// <summary>
    /// Returns true when the value's text is empty or only whitespace.
    /// </summary>
    class StringEmpty : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.IsNullOrEmpty(value.ToString().Trim());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {           
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// Returns a lookup filter that excludes ma_loai 51, 52 and 53 when the value is not a
    /// non-empty string or is exactly "Text", and an empty filter for any other text. These are the
    /// codes the so_khung, so_may, bien_kiem_soat_ptvc and sender cases in BindingReadonly compare
    /// against.
    /// </summary>
    public class FilterBySoHDBConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var newValue = value as String;
            if (string.IsNullOrEmpty(newValue)|| newValue== "Text")
            {
                return "ma_loai not in ('51','52','53')";
            }
            return "";
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
