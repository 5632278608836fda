/*
 * Filter dialog for the report. It collects the year, unit code, reduction date, opening date,
 * unit prefix and grid search conditions, checks them, and passes them to StartUp.CallGridReport.
 * On OK it hides itself before that call, because on first load the call opens the modal browse
 * and only returns once the browse closes. isFirstLoad starts true, and StartUp sets it false when
 * the user reopens the form from the browse, so later OKs refresh the existing browse instead of
 * building a new one. Unit names looked up here are stored in StartUp's static fields for the
 * title and the header table.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using LorlaNor;
using SmErrorLib;
using JalroTra;
using SmReport;

namespace FASOTS1B
{
    /// <summary>
    /// Interaction logic for frmLoc.xaml
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// Public so that StartUp.oBrowse_CTRL_L can set it false.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }
        /// <summary>
        /// Defaults the year to the current year and the reduction date to day 1 of the next month.
        /// In December, AddMonths rolls the date into January of the next year.
        /// </summary>
        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            
            txtNam.Text = DateTime.Now.Year.ToString();
            txtNam.Focus();
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.tableList;
            //--ngay giam tu ngay
            txtNgayGiam.Value = new DateTime(DateTime.Now.Year,DateTime.Now.Month,1).AddMonths(1) ;
        }

        public bool validateInput()
        {
            
            // The year must lie between 1900 and 2078. A null value converts to 0 and is rejected
            // here. Text that is not a number makes Convert throw, and the OK handler's catch logs
            // that error.
            if (Convert.ToDecimal(txtNam.Value) < 1900 || Convert.ToDecimal(txtNam.Value) > 2078)
            {
                ExMessageBox.Show(105, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNam.Focus();
                return false;
            }


            //--Bo phan su dung
            txtMaBPSD.SearchInit();
            // An empty code, or a null RowResult after SearchInit, rejects the input with message
            // 323.
            if (string.IsNullOrEmpty(txtMaBPSD.Text) || txtMaBPSD.RowResult == null)
            {
                ExMessageBox.Show(323, StartupBase.SysObj, "Chưa vào mã bộ phận sử dụng tài sản!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                txtMaBPSD.IsFocus = true;
                return false;
            }
            // Both dates are optional. An empty field passes, and only a non-empty value that is
            // not valid is rejected.
            if (!string.IsNullOrEmpty(txtNgayGiam.Text))
            {
                if (!txtNgayGiam.IsValueValid)
                {
                    ExMessageBox.Show(123, StartupBase.SysObj, "Ngày tháng không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtNgayGiam.Focus();
                    return false;
                }
            }
            if (!string.IsNullOrEmpty(txtNgayMoSo.Text))
            {
                if (!txtNgayMoSo.IsValueValid)
                {
                    ExMessageBox.Show(521, StartupBase.SysObj, "Ngày mở sổ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtNgayMoSo.Focus();
                    return false;
                }
            }

            return true;
        }


        public string getCondition()
        {
            string condition = " 1=1 ";
            return condition;
        }
        public string getFilter()
        {
            string condition = " 1=1 ";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim())) condition += " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
           
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    condition += " and " + GridSearch.arrStrFilter[0];
                }
            }
           
            return condition;
        }
        /// <summary>
        /// Turns a value into a quoted SQL literal chosen by type name. Strings get their quotes
        /// doubled, a DateTime becomes 'yyyyMMdd', and any other value uses its default string
        /// inside quotes.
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

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (validateInput())
                {
                    //-ngay giam
                    string ngayGiam = "";
                    // Stays empty when the field is blank. Otherwise it is formatted as yyyyMMdd
                    // for @ngay_giam.
                    if (!string.IsNullOrEmpty(txtNgayGiam.Text)) ngayGiam = string.Format("{0:yyyyMMdd}",(DateTime)txtNgayGiam.Value);

                    //-ngay mo so
                    if (!string.IsNullOrEmpty(txtNgayMoSo.Text)) StartUp.ngay_mo_so_ = string.Format("{0:dd-MM-yyyy}",(DateTime)txtNgayMoSo.Value);
                    string strCondition = getFilter();
                    // The lookup runs again so the unit names copied into StartUp match the code
                    // as it is now.
                    txtMaBPSD.SearchInit();
                    if (txtMaBPSD.RowResult != null)
                    {
                        StartUp.ten_bpsd = txtMaBPSD.RowResult["ten_bpts"].ToString();
                        StartUp.ten_bpsd2 = txtMaBPSD.RowResult["ten_bpts2"].ToString();
                    }
                    SmReport.Report.Properties["M_NAM"] = txtNam.Value;
                    // Hidden before the call, because on first load the call does not return until
                    // the browse closes.
                    this.Hide();
                   
                        // The period is always passed as 1. The year is parsed from the text, and
                        // a parse failure is caught and logged below.
                        StartUp.CallGridReport(isFirstLoad, int.Parse(txtNam.Text.Trim()), 1, txtMaBPSD.Text.Trim(), ngayGiam, strCondition, cbMau_bc.Value.ToString().Equals("0"));
                   
                    
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            // While the browse is open, the Closing handler from StartUp cancels this close and
            // hides the form instead.
            this.Close();
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtNam.SelectAll();
        }

        private void txtMaBPSD_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // When focus leaves the code box, shows column ten_bpts for language "V" and ten_bpts2
            // otherwise. Shows an empty string when no row matched.
            tblTenBPSD.Text = txtMaBPSD.RowResult == null
                ? ""
                : txtMaBPSD.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_bpts" : "ten_bpts2"].ToString();
        }
    }
}
