/*
 * Filter dialog for the report. It collects an end date, an account prefix, a unit code and a
 * report template, checks the date, and passes them to StartUp.CallGridGLSD1B, which runs the
 * query and shows the results grid. While the grid is open the form is hidden rather than closed,
 * so the same instance can be shown again from the grid. isFirstLoad tells CallGridGLSD1B whether
 * to build the grid or only refresh it. When the account box loses focus it shows the account name
 * in the user's language.
 */
using System;
using System.Windows;
using JalroTra;
using System.Windows.Controls;
using SmReport;


namespace GLSD1B
{
    /// <summary>
    /// Interaction logic for FrmGLSD1B.xaml
    /// </summary>
    public partial class FrmGLSD1B : FormFilter
    {


        #region Contructor
        /// <summary>
        /// Stays true until the CTRL_L handler in StartUp sets it false. From then on, OK refreshes
        /// the open grid instead of creating a new one.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmGLSD1B()
        {
            InitializeComponent();
        }
        #endregion

        #region Methods
        private void formFilter_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "GLSD1B";
            GridSearch.tableList = "ct00";

            // Calling the lost-focus handler directly fills the account name label for an initial
            // value before the user types anything.
            txtTaiKhoan.SearchInit();
            txtTaiKhoan_LostFocus(txtTaiKhoan, null);
            txtTaiKhoan.IsFocus = true;
        }
        /// <summary>
        /// Rejects a missing or empty end date, and a date the control marks invalid, moving focus
        /// back to the date box. The two branches differ only in message id.
        /// </summary>
        public bool validateInput()
        {
            if ((txtDenNgay.Value == null) || (string.IsNullOrEmpty(txtDenNgay.Value.ToString())))
            {
                ExMessageBox.Show(1665, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtDenNgay.Focus();
                return false;
            }
            else if (txtDenNgay.IsValueValid == false)
            {
                ExMessageBox.Show(1670, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtDenNgay.Focus();
                return false;
            }
            return true;
        }
        public string getFilter()
        {
            string filter = "";
            if (string.IsNullOrEmpty(txtTaiKhoan.Text.ToString())==false)
            {
                filter = filter + txtTaiKhoan.Text.ToString() + "%";
            }
            return filter;
        }
        /// <summary>
        /// Quotes a value as a SQL literal. Strings double embedded quotes (O'Neil becomes
        /// 'O''Neil'), dates become 'yyyyMMdd', and anything else is wrapped in quotes via its
        /// string form.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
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


        #region Events
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (validateInput())
                {
                    string filter = getFilter();
                    
                    // Hidden before the grid call because on the first load CallGridGLSD1B blocks
                    // in ShowDialog and closes this form itself afterwards.
                    Hide();
                    Report.Properties["M_NGAY_CT2"] = txtDenNgay.Value;
                    // Convert.ToInt16 throws if the template combo value is empty or not numeric;
                    // the catch below logs it.
                    StartUp.CallGridGLSD1B(isFirstLoad, txtDenNgay.Value, filter, txtMaDVCS.Text.Trim(), Convert.ToInt16(cbmau_bc.Value));                  
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
                // The form may already be hidden when an error occurs. It is shown again only
                // while its window handle still exists, so a closed form is not reshown.
                if (!IsVisible && new System.Windows.Interop.WindowInteropHelper(this).Handle != IntPtr.Zero)
                    Visibility = Visibility.Visible;
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Clears the name label when no lookup row is selected. Otherwise, only while the box has
        /// text, it shows ten_tk for M_LAN "V" and ten_tk2 for any other language.
        /// </summary>
        private void txtTaiKhoan_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTaiKhoan.RowResult == null)
            {
                tblTen_tk.Text = "";
            }
            else
            {
                if (String.IsNullOrEmpty(txtTaiKhoan.Text.ToString()) == false)
                    tblTen_tk.Text = StartupBase.M_LAN=="V"? txtTaiKhoan.RowResult["ten_tk"].ToString() : txtTaiKhoan.RowResult["ten_tk2"].ToString();

            }
        }
        #endregion
    }

}
