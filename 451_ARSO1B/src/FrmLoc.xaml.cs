/*
 * Collects the filter choices for a report and hands them to StartUp.CallGridReport. On load, the
 * account and customer lookups are initialised and their names are shown in the label chosen by
 * StartupBase.M_LAN. On OK, validateInput checks the dates and both lookups before anything is
 * read. The chosen codes, names and title lines are then copied into static fields, so they stay
 * set after this instance is hidden or closed. LostFocus handlers keep the name labels current and
 * put "0" back into blank numeric fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using JalroTra;
using SmReport;
using LorlaNor;
using SmErrorLib;

namespace ARSO1B
{
    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// Report title lines built on OK from the account and customer codes and names,
        /// upper-cased.
        /// </summary>
        public static string title_taikhoan = string.Empty;
        public static string title_khachhang = string.Empty;
        /// <summary>
        /// Both language variants of each name are stored; they are filled only when the lookup
        /// found a row.
        /// </summary>
        public static string ten_tk = string.Empty;
        public static string ten_tk2 = string.Empty;
        public static string ten_kh = string.Empty;
        public static string ten_kh2 = string.Empty;
        public static string tk = string.Empty;
        public static string kh = string.Empty;
        public bool isFirstLoad = true;
        /// <summary>
        /// Last accepted 0/1 value of the text box handled by txtTinhChiPhi_TextChanged; the box
        /// falls back to it when the user types any other integer.
        /// </summary>
        public string dau_cuoi = "0";
        public FrmLoc()
        {
            InitializeComponent();
            
            this.BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }

        void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets the default report type, so the int.Parse on OK has a number even if the user
            // never touches the field.
            txtLoaibc.Value = "0";
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "ct00";
            txtTk.SearchInit();
            // M_LAN "V" shows ten_tk, and any other language shows ten_tk2; a code with no
            // matching row clears the label.
            if (!string.IsNullOrEmpty(txtTk.Text))
            {
                if (txtTk.RowResult != null)
                    lblTenTk.Text = StartupBase.M_LAN.Equals("V") ? txtTk.RowResult["ten_tk"].ToString() : txtTk.RowResult["ten_tk2"].ToString();
                else lblTenTk.Text = "";
            }
            else
            {
                lblTenTk.Text = string.Empty;
            }
            //Khách hàng
            txtMaKhach.SearchInit();
            if (!string.IsNullOrEmpty(txtMaKhach.Text))
            {
                if (txtMaKhach.RowResult != null)
                    tblTen_kh.Text = StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString().Trim() : txtMaKhach.RowResult["ten_kh2"].ToString().Trim();
                else tblTen_kh.Text = "";
            }
            else
                tblTen_kh.Text = "";
            txtTk.IsFocus = true;
        }

        /// <summary>
        /// Shows the first failing check in a message box, focuses the offending field and returns
        /// false; checks run in order: single date, date range, account, customer.
        /// </summary>
        public bool validateInput()
        {
            // With only one date filled, that date must not have a year after 2078.
            if (string.IsNullOrEmpty(txtTuNgay.Text.Trim()))
            {
                if (!string.IsNullOrEmpty(txtDenNgay.Text.Trim()))
                {
                    if (((DateTime)txtDenNgay.Value).Year > 2078)
                    {
                        ExMessageBox.Show(2005, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu",
                                          MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtDenNgay.Focus();
                        return false;
                    }
                }
            }
            if (string.IsNullOrEmpty(txtDenNgay.Text.Trim()))
            {
                if (!string.IsNullOrEmpty(txtTuNgay.Text.Trim()))
                {
                    if (((DateTime)txtTuNgay.Value).Year > 2078)
                    {
                        ExMessageBox.Show(2020, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu",
                                          MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtTuNgay.Focus();
                        return false;
                    }
                }
            }
            // With both dates filled, from must not be later than to, and the from-year must lie
            // in 1900..2078; the to-year is not range-checked on this path.
            if ((!string.IsNullOrEmpty(txtDenNgay.Text.Trim()) && !string.IsNullOrEmpty(txtTuNgay.Text.Trim())))
            {

                if ((DateTime)txtTuNgay.Value > (DateTime)txtDenNgay.Value)
                {
                    ExMessageBox.Show(2030, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                                      MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtTuNgay.Focus();
                    txtTuNgay.SelectAll();
                    return false;
                }
                if (((DateTime)txtTuNgay.Value).Year < 1900 || ((DateTime)txtTuNgay.Value).Year > 2078)
                {
                    ExMessageBox.Show(2035, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu",
                                      MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtTuNgay.Focus();
                    return false;
                }
            }
            // CheckLostFocus is also required to pass, so a typed but unaccepted code fails here
            // as well as an empty one.
            if (string.IsNullOrEmpty(txtTk.Text.Trim()) || !txtTk.CheckLostFocus())
            {
                ExMessageBox.Show(2040, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK,
                                  MessageBoxImage.Asterisk);
                txtTk.IsFocus = true;
                return false;
            }
            // Lookup is re-run first so RowResult reflects the current text; a non-empty code with
            // no row gets its own message.
            txtMaKhach.SearchInit();
            if (string.IsNullOrEmpty(txtMaKhach.Text.Trim()) || !txtMaKhach.CheckLostFocus())
            {
                ExMessageBox.Show(2045, StartupBase.SysObj, "Chưa vào mã khách!", "", MessageBoxButton.OK,
                                  MessageBoxImage.Asterisk);
                txtMaKhach.IsFocus = true;
                return false;
            }
            else if (txtMaKhach.RowResult == null)
            {
                ExMessageBox.Show(2046, StartupBase.SysObj, "Mã khách không hợp lệ!", "", MessageBoxButton.OK,
                                  MessageBoxImage.Asterisk);
                txtMaKhach.IsFocus = true;
                return false;
            }
            return true;
        }

        public string getFilter()
        {
            // An always-true condition, so the report receives no extra restriction from this
            // form.
            var whereClause1 = " 1=1 ";

            return whereClause1;
        }

        /// <summary>
        /// Quotes a value as a SQL literal by its runtime type name: strings double any single
        /// quote, so O'Brien becomes 'O''Brien'; dates become eight digits, year then month then
        /// day; any other type is quoted through its default string form.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string ret = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    ret = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    ret = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    ret = string.Format("'{0}'", value);
                    break;
            }

            return ret;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (validateInput())
                {
                    tk = txtTk.Text;
                    kh = txtMaKhach.Text;
                    // Lookups are re-run after copying the codes, so the RowResult read below
                    // matches the submitted text.
                    txtTk.SearchInit();
                    txtMaKhach.SearchInit();
                    title_taikhoan = "TÀI KHOẢN: " + txtTk.Text.Trim().ToUpper() + " - " + lblTenTk.Text.Trim().ToUpper();
                    title_khachhang = "KHÁCH HÀNG: " + tblTen_kh.Text.Trim().ToUpper() + " (" + txtMaKhach.Text.Trim().ToUpper() + ")";
                    if (txtTk.RowResult != null)
                    {
                        ten_tk = txtTk.RowResult["ten_tk"].ToString();
                        ten_tk2 = txtTk.RowResult["ten_tk2"].ToString();
                    }
                    if (txtMaKhach.RowResult != null)
                    {
                        ten_kh = txtMaKhach.RowResult["ten_kh"].ToString();
                        ten_kh2 = txtMaKhach.RowResult["ten_kh2"].ToString();
                    }


                    string whereClause1 = getFilter();
                    // Hide, not Close, so this instance and its controls stay alive while the
                    // report is produced.
                    this.Hide();
                    // int.Parse and bool.Parse throw on blank or non-numeric values; the catch
                    // below logs that instead of letting it escape the handler.
                    StartUp.CallGridReport(isFirstLoad, txtTk.Text.Trim(), txtMaKhach.Text.Trim(), txtTuNgay.Value,
                                           txtDenNgay.Value,
                                           cbChiTiet.Value.ToString(), int.Parse(txtLoaibc.Text.Trim()),
                                            txtMDVCS.Text.Trim(),whereClause1
                     , bool.Parse(cbMau_bc.Value.ToString()));

                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtTinhChiPhi_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Limits the box to 0 or 1. Selecting all first makes the next keystroke replace the
            // whole text.
            TextBox txt = sender as TextBox;
            int value = -1;
            txt.SelectAll();
            // Non-integer text is undone by removing the characters added by the first change;
            // typing "a" over the selected text gives "a", offset 0, length 1, and the box becomes
            // empty.
            if (!int.TryParse(txt.Text, out value))
            {
                TextChange change = e.Changes.ElementAt(0);
                int addedLength = change.AddedLength;
                int offset = change.Offset;
                txt.Text = txt.Text.Remove(offset, addedLength);
            }
            else
            {
                // An integer other than 0 or 1, such as "5", is replaced by the last accepted
                // value in dau_cuoi.
                if (value == 0 || value == 1)
                    txt.Text = value.ToString();
                else txt.Text = dau_cuoi;
                dau_cuoi = txt.Text;
            }
        }

        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaKhach.Text))
            {
                // Unlike the load handler, a code with no matching row leaves the previous name in
                // place instead of clearing it.
                if (txtMaKhach.RowResult != null)
                    tblTen_kh.Text = StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString().Trim() : txtMaKhach.RowResult["ten_kh2"].ToString().Trim();
            }
            else tblTen_kh.Text = "";
        }

        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtTk.Text))
            {
                if (txtTk.RowResult != null)
                    lblTenTk.Text = StartupBase.M_LAN.Equals("V") ? txtTk.RowResult["ten_tk"].ToString() : txtTk.RowResult["ten_tk2"].ToString();
            }
            else
            {
                lblTenTk.Text = string.Empty;
            }
        }

        private void cbChiTiet_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank detail choice reverts to "0", so cbChiTiet still has a value when it is read
            // on OK.
            if (cbChiTiet.Text.Trim() == "") cbChiTiet.Text = "0";
        }

        private void txtPS_LostFocus(object sender, RoutedEventArgs e)
        {
            // Refills an empty report type with "0"; an empty value would make int.Parse throw on
            // OK.
            if (string.IsNullOrEmpty(txtLoaibc.Text))
                txtLoaibc.Value = "0";
        }


    }
}
