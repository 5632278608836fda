/*
 * A WPF filter dialog collects an account, a customer, a date range, an opening date, a unit code
 * and a layout flag for a report. On load it fills the account from the startup command parameter
 * and shows the account and customer names in the current language. On OK it validates the input
 * and refreshes both lookups. It then copies the chosen codes and names into static fields, hides
 * itself and passes the values to StartUp.CallGridReport. A flag set when the from-date changes
 * decides whether the opening date is copied from it when focus leaves.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using SmReport;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using DataRow = System.Data.DataRow;
using MessageBox = JalroTra.ExMessageBox;
 
namespace ARSO3VND
{
    /// <summary>
    /// Interaction logic for frmLoc.xaml
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// These static fields are shared by every instance and are written only in the OK handler.
        /// The name fields are set only when a lookup row exists, so they can keep values from an
        /// earlier run.
        /// </summary>
        public static string tk = string.Empty, kh = string.Empty, ten_tk = string.Empty, ten_tk2 = string.Empty,
            ten_kh = string.Empty, ten_kh2 = string.Empty, ma_nt_ = string.Empty;
        /// <summary>
        /// This is passed unchanged to CallGridReport, and nothing in this class changes it.
        /// </summary>
        public bool isFirstLoad = true;
        public string dau_cuoi = "0";
        /// <summary>
        /// The ValueChanged handler sets this and the focus-leave handler clears it, so the opening
        /// date is overwritten only after a real edit of the from-date.
        /// </summary>
        private bool isvaluechanged = false;
       

        public FrmLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            // The account lookup only offers accounts with tk_cn = 1 whose currency code starts
            // with StartUp.M_ma_nt0 or is empty. The currency code is concatenated directly into
            // the filter text.
            txtTk.Filter = "(dbo.trim(ma_nt) like '" + StartUp.M_ma_nt0 + "%' or isnull(ma_nt,'')='') AND tk_cn = 1";
            SysFunc.LoadIcon(this);
        }

        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = StartupBase.SysObj;
            // SearchInit runs after Text is assigned, so RowResult matches the command parameter
            // before the name label reads it.
            txtTk.Text = StartUp.commandInfo["parameter"].ToString();
            txtTk.SearchInit();

            if (!String.IsNullOrEmpty(txtTk.Text))
            {
                // When M_LAN is "V" the label shows ten_tk, otherwise ten_tk2. A code with no
                // matching row clears the label.
                if (txtTk.RowResult != null)
                    lblTenTk.Text = StartupBase.M_LAN.Equals("V") ? txtTk.RowResult["ten_tk"].ToString() : txtTk.RowResult["ten_tk2"].ToString();
                else
                    lblTenTk.Text = "";
            }
            else
            {
                lblTenTk.Text = string.Empty;
            }
            txtMaKhach.SearchInit();
            if (!String.IsNullOrEmpty(txtMaKhach.Text))
            {
                if (txtMaKhach.RowResult != null)
                    tblTen_kh.Text = StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString().Trim() : txtMaKhach.RowResult["ten_kh2"].ToString().Trim();
                else
                    tblTen_kh.Text = "";
            }
            else
                tblTen_kh.Text = "";
            // The opening date starts equal to the from-date.
            txtNgayMS.dValue = txtTuNgay.dValue;
        }

        /// <summary>
        /// The checks run in a fixed order, and the first failure shows a numbered message, focuses
        /// the offending field and returns false. For example, from 2024-05-01 to 2024-04-01 stops
        /// at message 2030 with the from-date selected.
        /// </summary>
        public bool validateInput()
        {
            // Kiem tra ngay nhap dung dinh dang hay khong
            if(string.IsNullOrEmpty(txtTuNgay.Text.Trim()))
            {
                // When only the to-date is filled, only its upper year bound is checked.
                if (!string.IsNullOrEmpty(txtDenNgay.Text.Trim()))
                {
                    if (((DateTime)txtDenNgay.Value).Year > 2078)
                    {
                        ExMessageBox.Show(2005, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK,
                                           MessageBoxImage.Information);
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
                        ExMessageBox.Show(2020, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK,
                                           MessageBoxImage.Information);
                        txtTuNgay.Focus();
                        return false;
                    }
                }

            }

            // With both dates filled, their order is checked before the year range, and the range
            // 1900–2078 is checked on the from-date only.
            if (!string.IsNullOrEmpty(txtDenNgay.Text.Trim()) && !string.IsNullOrEmpty(txtTuNgay.Text.Trim()))
            {
                if ((DateTime)txtTuNgay.Value > (DateTime)txtDenNgay.Value)
                {
                    ExMessageBox.Show(2030, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK,
                                                                        MessageBoxImage.Information);
                    txtTuNgay.Focus();
                    txtTuNgay.SelectAll();
                    return false;
                }
                else if (((DateTime)txtTuNgay.Value).Year < 1900 || ((DateTime)txtTuNgay.Value).Year > 2078)
                {
                    ExMessageBox.Show(2035, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK,
                                        MessageBoxImage.Information);
                    txtTuNgay.Focus();
                    return false;
                }
                        
            }
            // An empty account fails here, and so does a false result from CheckLostFocus. The
            // customer is only checked once the account passes.
            if (string.IsNullOrEmpty(txtTk.Text.Trim()) || !txtTk.CheckLostFocus())
            {
                ExMessageBox.Show(2040, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK,
                                                                    MessageBoxImage.Information);
                txtTk.IsFocus = true;
                return false;
            }
            else if (string.IsNullOrEmpty(txtMaKhach.Text.Trim()) || !txtMaKhach.CheckLostFocus())
            {
                ExMessageBox.Show(2045, StartupBase.SysObj, "Chưa vào mã khách!", "", MessageBoxButton.OK,
                                                                    MessageBoxImage.Information);
                txtMaKhach.IsFocus = true;
                return false;
            }
            else if (!string.IsNullOrEmpty(txtNgayMS.Text))
            {
                if (!txtNgayMS.IsValueValid)
                {
                    ExMessageBox.Show(2048, StartupBase.SysObj, "Ngày mở sổ không hơp lệ!", "", MessageBoxButton.OK,
                                                                    MessageBoxImage.Information);
                    txtNgayMS.Focus();
                    txtNgayMS.SelectAll();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The constant " 1=1 " makes the report filter match every row.
        /// </summary>
        public string getFilter()
        {
            string str = " 1=1 ";
            
            return str;
        }

        /// <summary>
        /// This turns a value into a quoted SQL literal. A string has its apostrophes doubled, so
        /// O'Hara becomes 'O''Hara', and a null string throws at Replace. A DateTime becomes
        /// yyyyMMdd, so 5 March 2024 becomes '20240305'. Any other value is quoted through its
        /// default formatting.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string ret = "";
            // The match is on the full type name, so only exact String and DateTime types get
            // special handling.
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
                    // Both lookups are refreshed so RowResult matches the current text before
                    // names are copied into the static fields.
                    txtMaKhach.SearchInit();
                    txtTk.SearchInit();

                    tk = txtTk.Text;
                    kh = txtMaKhach.Text;
                    if (txtTk.RowResult != null)
                    {
                        ten_tk = txtTk.RowResult["ten_tk"].ToString();
                        ten_tk2 = txtTk.RowResult["ten_tk2"].ToString();
                        ma_nt_ = txtTk.RowResult["ma_nt"].ToString();
                    }
                    if (txtMaKhach.RowResult != null)
                    {
                        ten_kh = txtMaKhach.RowResult["ten_kh"].ToString();
                        ten_kh2 = txtMaKhach.RowResult["ten_kh2"].ToString();
                    }

                    string filter = getFilter();
                    // The form is hidden, not closed, before the report is opened, so the instance
                    // and its field values remain available.
                    Hide();
                    // The customer name follows the language and is empty without a lookup row.
                    // Boolean.Parse accepts only "True" or "False" text from cbMau_bc; anything
                    // else throws into the catch below.
                    StartUp.CallGridReport(this.isFirstLoad, txtTk.Text.Trim(), txtMaKhach.Text.Trim(), txtMaKhach.RowResult == null ? "" : txtMaKhach.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString(), txtTuNgay.Value, txtDenNgay.Value, txtNgayMS.Value, txtMDVCS.Text.Trim(), filter, Boolean.Parse(cbMau_bc.Value.ToString()));
                }
            }
            catch (Exception ex)
            {
                // Exceptions from validation or the report call are logged here instead of
                // propagating.
                ErrorLog.CatchMessage(ex);
            }
        }

        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            
            Close();
        }

        /// <summary>
        /// If the text is set but no row was found, the label keeps its previous text; only empty
        /// text clears it.
        /// </summary>
        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaKhach.Text))
            {
                if (txtMaKhach.RowResult != null)
                    tblTen_kh.Text = StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString().Trim() : txtMaKhach.RowResult["ten_kh2"].ToString().Trim();
            }
            else
                tblTen_kh.Text = "";
        }

        /// <summary>
        /// Same rule as the customer label: ten_tk for "V", otherwise ten_tk2, and it is cleared
        /// only on empty text.
        /// </summary>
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

        private void txtngay_ct1_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
       
        {
            // The opening date is copied only when the from-date changed since focus last left it,
            // and the flag is cleared on every focus loss.
            if (isvaluechanged)
            {
                txtNgayMS.dValue = txtTuNgay.dValue;
            }
            isvaluechanged = false;

        }

        private void txtngay_ct1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
       
        {
            // This only marks the change; the copy happens when keyboard focus leaves.
            this.isvaluechanged = true;
        }
    }
}
