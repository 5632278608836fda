/*
 * A WPF filter dialog for a report. It collects an account, a customer, a date range, a unit code,
 * a report option and an extra date, then passes them to StartUp.CallGridReport. When the dialog
 * loads, it points the lookups at v_ARSO3 and shows the names of any prefilled codes in the
 * language chosen by StartupBase.M_LAN. On OK, the input is validated first. The chosen codes and
 * their names are then copied into static fields, and the dialog hides itself before the report is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using SmReport;


namespace ARSO3
{ 
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : FormFilter
    {      
        #region Declaration
        /// <summary>
        /// These are filled only by the OK handler, and only when the lookup finds a row, so an
        /// unmatched code leaves the previous names in place.
        /// </summary>
        public static string ten_kh = string.Empty;
        public static string ten_kh2 = string.Empty;

        public static string ten_tk = string.Empty;
        public static string ten_tk2 = string.Empty;
        /// <summary>
        /// Holds the currency column of the confirmed account.
        /// </summary>
        public static string ma_nt0 = string.Empty;

        public static string tk = string.Empty;
        public static string ma_kh = string.Empty;
        /// <summary>
        /// Passed unchanged to CallGridReport; this form never changes it.
        /// </summary>
        public bool isFirstLoad = true;
 
        /// <summary>
        /// Holds the last accepted 0/1 value of the text box handled by txtTinhChiPhi_TextChanged,
        /// which restores it when other digits are typed.
        /// </summary>
        public string dau_cuoi = "0";
        /// <summary>
        /// Set when the from-date changes and cleared when it loses focus, so ngay_ms follows the
        /// from-date only after a real edit.
        /// </summary>
        bool isvaluechanged = false;
        #endregion
       
        #region Constructor

        public FrmLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;

            // Restricts the account lookup to accounts with loai_tk = 1 and a non-empty currency
            // that does not start with StartUp.M_ma_nt0.
            txtTk.Filter = "not (dbo.trim(ma_nt) like '" + StartUp.M_ma_nt0 + "%' or isnull(ma_nt,'')='') AND loai_tk = 1";
            SysFunc.LoadIcon(this);
        }

        #endregion

        #region method
        #region Event

        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_ARSO3";
            // SearchInit resolves RowResult for text already in the box. The name comes from
            // ten_tk when M_LAN is "V" and from ten_tk2 otherwise.
            txtTk.SearchInit();
            if (!string.IsNullOrEmpty(txtTk.Text))
            {
                if (txtTk.RowResult != null) lblTenTk.Text = (StartupBase.M_LAN.Equals("V")) ? txtTk.RowResult["ten_tk"].ToString() : txtTk.RowResult["ten_tk2"].ToString();
                else lblTenTk.Text = "";
            }
            else
            {
                lblTenTk.Text = string.Empty;
            }

            txtMaKhach.SearchInit();
            if (!string.IsNullOrEmpty(txtMaKhach.Text))
            {
                if (txtMaKhach.RowResult != null) tblTen_kh.Text = (StartupBase.M_LAN.Equals("V")) ? txtMaKhach.RowResult["ten_kh"].ToString().Trim() : txtMaKhach.RowResult["ten_kh2"].ToString().Trim();
                else tblTen_kh.Text = "";
            }
            else tblTen_kh.Text = "";
            txtTk.IsFocus = true;
            // Seeds the extra date with the from-date on load.
            txtngay_ms.dValue = txtTuNgay.dValue;
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure shows its message id, moves focus and
        /// returns false. Equal from and to dates pass; a from-date after the to-date gives 150.
        /// </summary>
        public bool validateInput()
        {
            if (txtTuNgay.Value == null || txtTuNgay.Value.ToString() == "")
            {
                ExMessageBox.Show(125, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtTuNgay.Focus();
                return false;
            }
            else if (!txtTuNgay.IsValueValid)
            {
                ExMessageBox.Show(130, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtTuNgay.Focus();
                return false;
            }
            else if (txtDenNgay.Value == null || txtDenNgay.Value.ToString() == "")
            {
                ExMessageBox.Show(125, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtTuNgay.Focus();
                return false;
            }
            else if (!txtDenNgay.IsValueValid)
            {
                ExMessageBox.Show(130, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtDenNgay.Focus();
                return false;
            }
            else if ((DateTime)txtTuNgay.Value > (DateTime)txtDenNgay.Value)
            {
                ExMessageBox.Show(150, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtTuNgay.Focus();
                return false;
            }
            else if (string.IsNullOrEmpty(txtTk.Text.Trim()))
            {
                ExMessageBox.Show(2040, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtTk.IsFocus = true;
                return false;
            }
            else if (string.IsNullOrEmpty(txtMaKhach.Text.Trim()))
            {
                ExMessageBox.Show(2045, StartupBase.SysObj, "Chưa vào mã khách!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtMaKhach.IsFocus = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Always returns " 1=1 ", so the report gets no extra condition.
        /// </summary>
        public string getFilter()
        {
            string result = " 1=1 ";
            return result;
        }

        /// <summary>
        /// Kiểm tra giá trị truyền vào để chuyển sang kiểu Sql
        /// </summary>
        /// <param name="value">dữ liệu cần chuyển đổi sang kiểu chuỗi</param>
        /// <param name="ValueType">Là kiểu dữ liệu của giá trị mà ta đã truyền vào</param>
        /// <returns> Trả kết quả sau khi chuyển đổi</returns>
        public string ConvertDataToSql(Object value, Type ValueType)
        {
            // Wraps every value in single quotes. A string has its apostrophes doubled, so O'Neil
            // becomes 'O''Neil'. A DateTime is written as 'yyyyMMdd'. Any other value uses its
            // ToString, so 12 becomes '12'.
            string result = "";

            switch (ValueType.ToString())
            {
                case "System.String":
                    result = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    result = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    result = string.Format("'{0}'", value);
                    break;
            }

            return result;
        }
        #endregion
        #endregion
        #region Event

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (validateInput())
                {
                    tk = txtTk.Text;
                    ma_kh= txtMaKhach.Text;
                    // SearchInit is called again so RowResult matches the current text before the
                    // names are read.
                    txtMaKhach.SearchInit();
                    if (txtMaKhach.RowResult != null)
                    {
                        ten_kh = txtMaKhach.RowResult["ten_kh"].ToString();
                        ten_kh2 = txtMaKhach.RowResult["ten_kh2"].ToString();
                    }

                    txtTk.SearchInit();
                    if (txtTk.RowResult != null)
                    {
                        ten_tk = txtTk.RowResult["ten_tk"].ToString();
                        ten_tk2 = txtTk.RowResult["ten_tk2"].ToString();
                        ma_nt0 = txtTk.RowResult["ma_nt"].ToString();
                    }
                   
                    string sqlFind = getFilter();
                    // The dialog is hidden, not closed, before the report runs.
                    Hide();

                    txtTk.SearchInit();
                    // An empty currency is passed when the account text matches no row.
                    string ma_nt = (txtTk.RowResult == null) ? "" : txtTk.RowResult["ma_nt"].ToString();

                    // bool.Parse throws unless cbMau_bc holds "True" or "False"; the exception is
                    // logged by the catch below.
                    StartUp.CallGridReport(isFirstLoad, txtTk.Text.Trim(),ma_nt, txtMaKhach.Text.Trim(), tblTen_kh.Text, txtTuNgay.Value, txtDenNgay.Value, txtMDVCS.Text.Trim(), sqlFind, bool.Parse(cbMau_bc.Value.ToString()), txtngay_ms.Value);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void txtTinhChiPhi_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the box at "0" or "1". Non-numeric input removes the characters added by the
            // first change. A pure deletion has AddedLength 0, so text such as an empty box is
            // left as it is.
            var textBox = sender as TextBox;
            int iCheckCham = -1;
            textBox.SelectAll();
            if (!int.TryParse(textBox.Text, out iCheckCham))
            {
                var change = e.Changes.ElementAt(0);
                var addedLength = change.AddedLength;
                var offset = change.Offset;
                textBox.Text = textBox.Text.Remove(offset, addedLength);
            }
            else
            {
                // For example, typing 1 after "0" gives "01", which parses to 1 and becomes "1".
                // Typing 5 gives "05", which parses to 5 and reverts to dau_cuoi.
                if (iCheckCham == 0 || iCheckCham == 1)
                    textBox.Text = iCheckCham.ToString();
                else
                    textBox.Text = dau_cuoi;
                dau_cuoi = textBox.Text;
            }
        }

        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaKhach.Text))
            {
                // When the code matches no row, the label keeps its old text here, unlike the
                // Loaded handler, which clears it.
                if (txtMaKhach.RowResult != null) tblTen_kh.Text = (StartupBase.M_LAN.Equals("V")) ? txtMaKhach.RowResult["ten_kh"].ToString().Trim() : txtMaKhach.RowResult["ten_kh2"].ToString().Trim();
            }
            else tblTen_kh.Text = "";
        }

        private void txtTk_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtTk.Text))
            {
                // As with the customer, an unmatched account leaves the previous name shown.
                if (txtTk.RowResult != null) lblTenTk.Text = (StartupBase.M_LAN.Equals("V")) ? txtTk.RowResult["ten_tk"].ToString() : txtTk.RowResult["ten_tk2"].ToString();
            }
            else
            {
                lblTenTk.Text = string.Empty;
            }
        }
        #endregion

        private void txtngay_ct1_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Only a from-date edited since its last focus loss overwrites ngay_ms, so simply
            // tabbing through does not replace a manually entered extra date.
            if (isvaluechanged)
            {
                txtngay_ms.dValue = txtTuNgay.dValue;
            }
            isvaluechanged = false;
        }

        private void txtngay_ct1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            isvaluechanged = true;
        }
    }
}
