/*
 * A filter dialog collects an account, a customer, a date range and report options, then checks
 * them. It records titles in both languages in static fields, hides itself and hands the values to
 * StartUp.CallGridReport. Loading and the lost-focus handlers fill the name labels from each
 * lookup's RowResult, using the ten_* column when StartupBase.M_LAN is "V" and the ten_*2 column
 * otherwise. The OK handler reads and passes nothing until validateInput succeeds.
 */
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using DalnoLio;
using SmErrorLib;
using SysLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ARSO1C
{
    /// <summary>
    /// Interaction logic for frmLoc.xaml
    /// </summary>
    public partial class FrmLoc
    {
        /// <summary>
        /// Passed unchanged to CallGridReport; nothing in this form changes it.
        /// </summary>
        public bool isFirstLoad = true;
        /// <summary>
        /// Last accepted 0 or 1 in the restricted text box; an out-of-range number reverts the box
        /// to this value.
        /// </summary>
        public string dau_cuoi = "0";
        /// <summary>
        /// Static, so the codes, names and titles stay set after the form is hidden and are shared
        /// by every FrmLoc instance; only the OK handler fills them.
        /// </summary>
        public static string title_taikhoan = string.Empty, title_khachhang = string.Empty, title_taikhoan2 = string.Empty,
                        title_khachhang2 = string.Empty, ten_tk = string.Empty, ten_tk2 = string.Empty, ten_kh = string.Empty,
                        ten_kh2 = string.Empty, tk = string.Empty, kh = string.Empty;


        public FrmLoc()
        {
            InitializeComponent();
        }

        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            #region Form Load
            // The report type starts at 0 because the OK handler parses it with int.Parse.
            txtLoaibc.Value = "0";
            // The lookup grid gets the shared system object and its table name before SearchInit
            // runs on the lookup boxes.
            GridSearch.SysObj = StartupBase.SysObj;
			GridSearch.tableList = "ct00";
			txtTk.SearchInit();
			// An empty code clears the label, and a code whose lookup found no row also gets an
			// empty label.
			if (!string.IsNullOrEmpty(txtTk.Text))
			{
				if(txtTk.RowResult != null)
					lblTenTk.Text = StartupBase.M_LAN.Equals("V") ? txtTk.RowResult["ten_tk"].ToString() : txtTk.RowResult["ten_tk2"].ToString();
				else
					lblTenTk.Text = "";
			}
			else
				lblTenTk.Text=string.Empty;
			txtMaKhach.SearchInit();
			if (!string.IsNullOrEmpty(txtMaKhach.Text))
			{
				if(txtMaKhach.RowResult != null)
					tblTen_kh.Text = StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString().Trim() : txtMaKhach.RowResult["ten_kh2"].ToString().Trim();
				else
					tblTen_kh.Text = "";
			}
			else
				tblTen_kh.Text ="";
			
			txtTk.IsFocus = true;
            #endregion Form Load
        }

        
        /// <summary>
        /// Returns false at the first failed check, after showing a numbered message and moving
        /// focus to that field, so later checks run only once the earlier ones pass.
        /// </summary>
        public bool validateInput()
        {

            #region validate date
            // When only one date is filled, its year must not exceed 2078; if both are empty this
            // section passes.
            if (string.IsNullOrEmpty(txtTuNgay.Text.Trim()))
            {
                if (!string.IsNullOrEmpty(txtDenNgay.Text.Trim()))
                {
                    if (((DateTime)txtDenNgay.Value).Year > 2078)
                    {

                        ExMessageBox.Show(2005, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtDenNgay.Focus();
                        return false;
                    }
                }
            }
            else
            {
                if (string.IsNullOrEmpty(txtDenNgay.Text.Trim()))
                {
                    if (((DateTime)txtTuNgay.Value).Year > 2078)
                    {

                        ExMessageBox.Show(2020, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtTuNgay.Focus();
                        return false;
                    }
                }
            }
            #endregion validate date

            #region check min & max Date
            // With both dates filled, the from-date must not be later than the to-date and its
            // year must lie in 1900..2078; a from-date one day after the to-date fails with
            // message 2030.
            if (!string.IsNullOrEmpty(txtDenNgay.Text.Trim()) && !string.IsNullOrEmpty(txtTuNgay.Text.Trim()))
            {



                if ((DateTime)txtTuNgay.Value > (DateTime)txtDenNgay.Value)
                {
                    ExMessageBox.Show(2030, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtTuNgay.Focus();
                    txtTuNgay.SelectAll();
                    return false;
                }

                if (((DateTime)txtTuNgay.Value).Year < 1900 || ((DateTime)txtTuNgay.Value).Year > 2078)
                {

                    ExMessageBox.Show(2035, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtTuNgay.Focus();
                    return false;
                }
            }
            #endregion check min & max Date

            #region Check Tai khoan and Ma khach
            // CheckLostFocus must also succeed, so a typed code that the lookup rejects is
            // reported the same way as a missing account.
            if (string.IsNullOrEmpty(txtTk.Text.Trim()) || !txtTk.CheckLostFocus())
            {
                ExMessageBox.Show(2040, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTk.IsFocus = true;
                return false;
            }
            // The customer lookup is re-initialised before its RowResult is tested, and a code
            // with no matching row gets its own message, 2046.
            txtMaKhach.SearchInit();
            if (string.IsNullOrEmpty(txtMaKhach.Text.Trim()) || !txtMaKhach.CheckLostFocus())
            {
                ExMessageBox.Show(2045, StartupBase.SysObj, "Chưa vào mã khách!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaKhach.IsFocus = true;
                return false;
            }
            else if (txtMaKhach.RowResult == null)
            {
                ExMessageBox.Show(2046, StartupBase.SysObj, "Mã khách không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaKhach.IsFocus = true;
                return false;
            }
            #endregion Check Tai khoan and Ma khach

            return true;
        }

        /// <summary>
        /// Builds a quoted SQL literal from the runtime type name: strings double their single
        /// quotes, so O'Ha becomes 'O''Ha'; dates become 'yyyyMMdd'; any other value is quoted
        /// through its string form, so 5 becomes '5'.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string newValue = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    newValue = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    newValue = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    newValue = string.Format("'{0}'", value);
                    break;
            }
            return newValue;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (validateInput())
                {
                    tk = txtTk.Text; kh = txtMaKhach.Text;
                    txtTk.SearchInit();
                    txtMaKhach.SearchInit();
                    // Titles are first built from the visible labels and then replaced from the
                    // lookup rows when a row exists. They fall back to the label text when a
                    // lookup has no row, and the second-language titles are set only when a row
                    // exists.
                    title_taikhoan = "TÀI KHOẢN: " + txtTk.Text.Trim().ToUpper() + " - " + lblTenTk.Text.Trim().ToUpper();
                    title_khachhang = "KHÁCH HÀNG: " + (tblTen_kh.Text.Trim()).ToUpper() + " (" + (txtMaKhach.Text.Trim()).ToUpper() + ")";
                    if(txtTk.RowResult != null)
					{
                        ten_tk = txtTk.RowResult["ten_tk"].ToString();
                        ten_tk2 = txtTk.RowResult["ten_tk2"].ToString();
                        title_taikhoan = "TÀI KHOẢN: " + txtTk.Text.Trim().ToUpper() + " - " + ten_tk;
                        title_taikhoan2 = "ACCOUNT: " + txtTk.Text.Trim().ToUpper() + " - " + ten_tk2;
                    }
                    if (txtMaKhach.RowResult != null)
					{
                        ten_kh = txtMaKhach.RowResult["ten_kh"].ToString();
                        ten_kh2 = txtMaKhach.RowResult["ten_kh2"].ToString();
						title_khachhang = "KHÁCH HÀNG: " + ten_kh + " (" + (txtMaKhach.Text.Trim()).ToUpper() + ")";
						title_khachhang2 = "CUSTOMER: " + ten_kh2 + " (" + (txtMaKhach.Text.Trim()).ToUpper() + ")";
                    }

                    #region call gridReport
                    // A filter that is always true and a zero chot value are sent as fixed
                    // arguments.
                    string where = " 1=1 ";
                    int chot = 0;
                    // The form is hidden, not closed, before the report is called.
                    this.Hide();
                    // int.Parse and bool.Parse throw if the report type text is not an integer or
                    // the cbMau_bc value does not read True or False; the catch below logs such
                    // failures.
                    StartUp.CallGridReport(isFirstLoad, txtTk.Text.Trim(), txtMaKhach.Text.Trim(), txtTuNgay.Value, txtDenNgay.Value, ((object)cbChiTiet.Value).ToString(), int.Parse(txtLoaibc.Text.Trim()), txtMDVCS.Text.Trim(), where, bool.Parse((cbMau_bc.Value).ToString()), chot);
                    #endregion call gridReport
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Keeps the box holding 0 or 1. Non-numeric input removes just the inserted characters at
        /// the change's offset. A number other than 0 or 1 reverts to dau_cuoi, so typing 5 after 1
        /// gives 15, which goes back to 1.
        /// </summary>
        private void txtTinhChiPhi_TextChanged(object sender, TextChangedEventArgs e)
        {
            #region Xử lý check giá trị nhập chỉ được nhập giá trị 0 hoăc1

            var t = sender as TextBox;
            int value = -1;
            t.SelectAll();
            if (!int.TryParse(t.Text, out value))
            {
                // Only the first recorded change is undone.
                TextChange change = e.Changes.ElementAt(0);
                int addedLength = change.AddedLength;
                int offset = change.Offset;
                t.Text = t.Text.Remove(offset, addedLength);
                return;
            }
            else
            {
                if (value == 0 || value == 1)
                    t.Text = value.ToString();
                else
                {
                    t.Text = dau_cuoi;
                }
                dau_cuoi = t.Text;

            }
            #endregion
        }

        /// <summary>
        /// When the code is non-empty but has no lookup row, the previous name stays on screen.
        /// </summary>
        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaKhach.Text))
            {
				if(txtMaKhach.RowResult != null)
				tblTen_kh.Text = StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString().Trim() : txtMaKhach.RowResult["ten_kh2"].ToString().Trim();
            }
            else
                tblTen_kh.Text = "";
        }

        /// <summary>
        /// As with the customer, a non-empty code without a lookup row leaves the old account name
        /// shown.
        /// </summary>
        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtTk.Text))
			{
				if(txtTk.RowResult != null)
                lblTenTk.Text = StartupBase.M_LAN.Equals("V") ? txtTk.RowResult["ten_tk"].ToString() : txtTk.RowResult["ten_tk2"].ToString();
            }
            else
                lblTenTk.Text = string.Empty;
        }

        private void cbChiTiet_LostFocus(object sender, RoutedEventArgs e)
        {
            // Blank text is reset to 0 when focus leaves.
            if (cbChiTiet.Text.Trim() == "")
                cbChiTiet.Text = "0";                                    
        }

        private void txtPS_LostFocus(object sender, RoutedEventArgs e)
        {
            // Keeps the report type non-empty for the int.Parse in the OK handler.
            if (string.IsNullOrEmpty(txtLoaibc.Text))
                txtLoaibc.Value = "0";
        }
    }
}
