/*
 * Runs the filter dialog for the report. On load it fills the account box from StartUp.tk and
 * shows the account name. On OK it checks the account and the dates and copies the account code
 * and names into StartUp's static fields. It then hides itself and passes the date range, opening
 * date, account, unit and template to StartUp.CallGridReport. Changing the year fills the date
 * range with that whole year, and changing the from-date copies it into the opening date.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using SmReport;
using JalroTra;
using SmErrorLib;
using LorlaNor;

namespace GLSO1DA
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        public string dau_cuoi = "0";
        public Boolean IsFirstLoad = true;
        public FrmLoc()
        {
            InitializeComponent();
            // Lets bindings in the form's XAML reach the shared system object.
            BindingSysObj = StartupBase.SysObj;
         
            LorlaNor.SysFunc.LoadIcon(this);
            // The year box starts at the current year; its lost-focus handler turns it into a
            // full-year date range.
            txtYear2.Value = DateTime.Today.Year;
        }

        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {

            GridSearch.SysObj = StartupBase.SysObj;
            // The lookup control needs the system object and the table list before SearchInit can
            // resolve a code.
            GridSearch.tableList = StartUp.tableList;
            txtTaiKhoan.Text = StartUp.tk;
            txtTaiKhoan.SearchInit();
            // The handler ignores its arguments, so calling it with nulls just refreshes the
            // account name label for the preloaded code.
            txtTaiKhoan_PreviewLostFocus(null, null);
            // The opening date starts equal to the from-date.
            txtNgayMoSo.dValue = txtCTTuNgay.dValue;
            txtTaiKhoan.IsFocus = true;
        }

        /// <summary>
        /// Set when the from-date changes and cleared when it loses focus, so the opening date is
        /// only overwritten after a real edit.
        /// </summary>
        private bool isvaluechanged = false;

  

        /// <summary>
        /// Checks the fields in a fixed order and stops at the first failure: it shows a message,
        /// focuses the bad field and returns false. An empty date is allowed; OK then fills in a
        /// default for it.
        /// </summary>
        public bool validateInput()
        {
            // Re-running the lookup makes RowResult match the code now typed, so an unknown code
            // gives null.
            txtTaiKhoan.SearchInit();
            if (txtTaiKhoan.RowResult == null)
            {
                ExMessageBox.Show(381, StartupBase.SysObj, "Chưa vào tài khoản!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                txtTaiKhoan.Focus();
                return false;
            }

            if (string.IsNullOrEmpty(txtCTTuNgay.Text.Trim()))
            {
                if (!string.IsNullOrEmpty(txtCTDenNgay.Text.Trim()))
                {
                    // An empty from-date is later replaced by M_NGAY_KY1, so the to-date must not
                    // fall before the start of that period.
                    if (((DateTime)txtCTDenNgay.Value).Year > 2078)
                    {
                        ExMessageBox.Show(385, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtCTDenNgay.Focus();
                        return false;
                    }
                    
                    if ((DateTime)txtCTDenNgay.Value < NgayTC.GetStartDate(StartUp.M_NGAY_KY1))
                    {
                        ExMessageBox.Show(390, StartupBase.SysObj, "Đến ngày phải lớn hơn hoặc bằng ngày của kỳ mở sổ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtCTDenNgay.Focus();
                        return false;
                    }

                }
            }

            // With only a from-date given, only its upper year bound is checked here.
            if (string.IsNullOrEmpty(txtCTDenNgay.Text.Trim()))
            {
                if (!string.IsNullOrEmpty(txtCTTuNgay.Text.Trim()))
                {
                    
                    if (((DateTime)txtCTTuNgay.Value).Year > 2078)
                    {
                        ExMessageBox.Show(400, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtCTTuNgay.Focus();
                        return false;
                    }
                    
                }
            }
            
            // With both dates given, the from-date must not be after the to-date and must lie in
            // years 1900 to 2078.
            if (!string.IsNullOrEmpty(txtCTDenNgay.Text.Trim()) && !string.IsNullOrEmpty(txtCTTuNgay.Text.Trim()))
            {
                if ((DateTime)txtCTTuNgay.Value > (DateTime)txtCTDenNgay.Value)
                {
                    ExMessageBox.Show(410, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtCTTuNgay.Focus();
                    return false;
                }
                if (((DateTime)txtCTTuNgay.Value).Year < 1900 || ((DateTime)txtCTTuNgay.Value).Year > 2078)
                {
                    ExMessageBox.Show(415, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtCTTuNgay.Focus();
                    return false;
                }
            }

            // IsValueValid is checked only when the box has text, so an empty date still passes.
            if (!string.IsNullOrEmpty(txtCTDenNgay.Text.Trim()) && !txtCTDenNgay.IsValueValid)
            {
                ExMessageBox.Show(433, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtCTDenNgay.Focus();
                return false;
            }
            if (!string.IsNullOrEmpty(txtCTTuNgay.Text.Trim()) && !txtCTTuNgay.IsValueValid)
            {
                ExMessageBox.Show(437, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtCTTuNgay.Focus();
                return false;
            }
            // The opening date is optional, but if given it must be valid and within years 1900 to
            // 2078.
            if (!string.IsNullOrEmpty(txtNgayMoSo.Text.Trim()))
            {
                if (!txtNgayMoSo.IsValueValid)
                {
                    ExMessageBox.Show(419, StartupBase.SysObj, "Ngày mở sổ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtNgayMoSo.Focus();
                    return false;
                }
                if (((DateTime)txtNgayMoSo.Value).Year < 1900 || ((DateTime)txtNgayMoSo.Value).Year > 2078)
                {
                    ExMessageBox.Show(416, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtNgayMoSo.Focus();
                    return false;
                }
                
            }

            return true;
        }

        /// <summary>
        /// Returns a condition that is true for every row, so it filters nothing.
        /// </summary>
        public String getCondition()
        {
            String strCond = " 1=1 ";
            return strCond;
        }

        public String getFilter()
        {
            String strfilter = " 1=1 ";
           
            return strfilter;
        }

        /// <summary>
        /// Turns a value into a quoted SQL literal chosen by the name of its type.
        /// </summary>
        public String ConvertDataToSql(Object value, Type ValueType)
        {
            String retValue = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    // Single quotes are doubled, so O'Neil becomes 'O''Neil'.
                    retValue = String.Format("'{0}'", (value as String).Replace("'", "''"));
                    break;

                case "System.DateTime":
                    // Dates are written as yyyyMMdd with no separators.
                    retValue = String.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;

                default:
                    // Other types are quoted from their default string form without escaping.
                    retValue = String.Format("'{0}'", value);
                    break;
            }
            return retValue;
        }

        /// <summary>
        /// Does nothing when validation fails. Any exception from the lookup, the conversions or
        /// the report call is passed to ErrorLog and the dialog stays hidden if Hide already ran.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try 
            {
                if (validateInput())
                {
                    txtTaiKhoan.SearchInit();
                    if (txtTaiKhoan.RowResult != null)
                    {
                        StartUp.g_tk = txtTaiKhoan.Text;
                        StartUp.g_ten_tk = txtTaiKhoan.RowResult["ten_tk"].ToString();
                        StartUp.g_ten_tk2 = txtTaiKhoan.RowResult["ten_tk2"].ToString();
                    }
                    
                    String filter1 = getFilter();
                    String cond = getCondition();

                    // The dialog is hidden, not closed, so it keeps its values.
                    Hide();
                    DateTime ngay_ct1, ngay_ct2;
                    // An empty from-date defaults to M_NGAY_KY1, and an empty to-date defaults to
                    // the last day of 2078, the highest year validation accepts.
                    if (string.IsNullOrEmpty(txtCTTuNgay.Text.Trim()))
                        ngay_ct1 = StartUp.M_NGAY_KY1;
                    else
                        ngay_ct1 = (DateTime)txtCTTuNgay.Value;

                    if (string.IsNullOrEmpty(txtCTDenNgay.Text.Trim()))
                        ngay_ct2 = new DateTime(2078, 12, 31);
                    else
                        ngay_ct2 = (DateTime)txtCTDenNgay.Value;

                    // The opening date goes as text in dd-MM-yyyy form, or as an empty string when
                    // the box is empty.
                    StartUp.CallGridReport(IsFirstLoad, txtYear2.Value, ngay_ct1, ngay_ct2, string.IsNullOrEmpty(txtNgayMoSo.Text.Trim()) ? "" : Convert.ToDateTime(txtNgayMoSo.Value).ToString("dd-MM-yyyy"), txtTaiKhoan.Text.Trim(), lblTenTaiKhoan.Text.Trim(), txtMaDVCS.Text.Trim(), Convert.ToInt16(cbmau_bc.Value));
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

        /// <summary>
        /// Shows the name in the language set by M_LAN: ten_tk for V, ten_tk2 for anything else,
        /// and clears it when the code has no match.
        /// </summary>
        private void txtTaiKhoan_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtTaiKhoan.RowResult == null)
                lblTenTaiKhoan.Text = "";
            else
                if (StartupBase.M_LAN == "V")
                    lblTenTaiKhoan.Text = txtTaiKhoan.RowResult["ten_tk"].ToString().Trim();
                else
                    lblTenTaiKhoan.Text = txtTaiKhoan.RowResult["ten_tk2"].ToString().Trim();
        }

        /// <summary>
        /// Copies the from-date into the opening date only if it changed since the last focus loss.
        /// </summary>
        private void txtngay_ct1_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (isvaluechanged)
            {
                txtNgayMoSo.dValue = txtCTTuNgay.dValue;
            }
            isvaluechanged = false;
        }

        private void txtngay_ct1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            isvaluechanged = true;
        }

        private void txtYear2_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty, zero or out-of-range year is replaced by the current year before the range
            // is built.
            if (txtYear2.Value == DBNull.Value || 
                (txtYear2.Value).ToString() == "0" ||
                Convert.ToInt32(txtYear2.Value) < 1900 ||
                Convert.ToInt32(txtYear2.Value) > 2078
                )
            {
                txtYear2.Text = DateTime.Now.Year.ToString();
            }

            // A year Y gives the range from 1 January to 31 December of Y.
            txtCTTuNgay.Value = new DateTime((int)txtYear2.nValue, 1, 1);
            txtCTDenNgay.Value = new DateTime((int)txtYear2.nValue, 12, 31);
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selects all text on focus so typing replaces the number.
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
        }

    }
}
