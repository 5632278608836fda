/*
 * Collects a year, a from/to period range, a ma_dvcs prefix, a loai_cc code, a department code and
 * grid-search conditions, checks them and starts a grid report. On load the year and default
 * periods are filled in, and the period fields' lost-focus handlers run to show the period dates.
 * The OK handler then calls validateInput, builds a SQL WHERE fragment with getFilter, hides the
 * form and passes the values to StartUp.CallGridReport. The lookup boxes' preview-lost-focus
 * handlers show the matched row's name in the language chosen by StartupBase.M_LAN.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using SmErrorLib;
using SmReport;
namespace FXBCKHNV
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        
        public FrmLoc()
        {
            InitializeComponent();
            // The form's BindingSysObj comes from the shared StartupBase.SysObj, the same object
            // that GridSearch and the message boxes use.
            BindingSysObj = JalroTra.StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
        }
        
        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            // The year is reset to the current year on every load, but only an empty to-period
            // gets the current month, so a to-period that is already set is kept.
            txtNam.Text = DateTime.Now.Year.ToString();
            if (string.IsNullOrEmpty(txtDenKy.Text.Trim()))
                txtDenKy.Text = DateTime.Now.Month.ToString();

            txtNam.Focus();
            // Calling the lost-focus handlers directly fills the period date labels without
            // waiting for a focus change. Both ignore their sender and arguments, so null is
            // passed.
            if (string.IsNullOrEmpty(txtTuKy.Text.Trim()) == false)
                txtTuKy_LostFocus(null, null);
            if (string.IsNullOrEmpty(txtDenKy.Text.Trim()) == false)
                txtDenKy_LostFocus(null, null);
            // GridSearch needs SysObj and the table list before getFilter calls
            // _GenerateSQLString.
            GridSearch.SysObj = JalroTra.StartupBase.SysObj;
            GridSearch.tableList = StartUp.tableList;
            
        }
       
        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, which shows a message, moves
        /// focus to the failing field and returns false. Periods are only checked to be integers
        /// with from not above to, so 3 to 2 fails; the 1 to 12 range is not checked here. The year
        /// must lie between 1900 and 2078.
        /// </summary>
        public bool validateInput()
        {
            var x = 0;
            var frT = int.TryParse(txtTuKy.Text.Trim(), out x);

            if (frT == false)
            {
                ExMessageBox.Show(90, JalroTra.StartupBase.SysObj, "Từ kỳ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTuKy.Focus();
                txtTuKy.SelectAll();
                return false;
            }
            var toT = int.TryParse(txtDenKy.Text.Trim(), out x);

            if(toT==false)
            {
                ExMessageBox.Show(95, JalroTra.StartupBase.SysObj, "Đến kỳ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtDenKy.Focus();
                txtDenKy.SelectAll();
                return false;
            }

            if (int.Parse(txtTuKy.Text.Trim()) > int.Parse(txtDenKy.Text.Trim()))
            {
                ExMessageBox.Show(100, JalroTra.StartupBase.SysObj, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTuKy.Focus();
                txtTuKy.SelectAll();
                return false;
            }

            if (Convert.ToDecimal(txtNam.Value) < 1900 || Convert.ToDecimal(txtNam.Value) > 2078)
            {
                ExMessageBox.Show(105, JalroTra.StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam.Focus();
                return (false);
            }
            if (!string.IsNullOrEmpty(txtMaBPSD.Text))
            {
                // A non-empty department code is resolved with SearchInit, and the code is
                // rejected when RowResult holds no matching row.
                txtMaBPSD.SearchInit();
                if (txtMaBPSD.RowResult == null)
                {
                    ExMessageBox.Show(109, JalroTra.StartupBase.SysObj, "Mã bộ phận không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMaBPSD.Focus();
                    return (false);
                }
            }
            return (true);

        }

        /// <summary>
        /// Returns a condition that matches every row.
        /// </summary>
        public string getCondition()
        {
            string condition = " 1=1 ";
            return condition;
        }

        /// <summary>
        /// Starts from 1=1 so that each condition can be appended with AND. Single quotes in typed
        /// values are doubled. ma_dvcs is a prefix match through a trailing %, while loai_cc gets
        /// no wildcard, so it matches exactly unless the user types one. The first string from
        /// GridSearch, if there is one, is appended last.
        /// </summary>
        public string getFilter()
        {
            string filter = " 1=1 ";

            // Check ma_dvcs
            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                filter += " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";

            //Check loai cap dorsarel nhan
            if (!string.IsNullOrEmpty(txtLoaiCC.Text))
                filter += " AND loai_cc Like '" + txtLoaiCC.Text.Replace("'", "''") + "'";

            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    filter += " and " + GridSearch.arrStrFilter[0];
                }
            }

            return filter;

        }

        /// <summary>
        /// Formats a value as a quoted SQL literal chosen by its type name. Strings get their
        /// single quotes doubled, dates are written as yyyyMMdd, and any other type is quoted
        /// through its string form, so 5 becomes '5'.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string ConVertvalue = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    ConVertvalue = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    ConVertvalue = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    ConVertvalue = string.Format("'{0}'", value);
                    break;
            }

            return ConVertvalue;
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing happens unless validation passes. The filter is built before Hide. The
                // report receives the year, both periods, the filter, the raw department code and
                // cbMau_bc parsed as a bool. Any exception, including a parse failure, goes to
                // ErrorLog.CatchMessage.
                if (validateInput())
                {
                    string filter = getFilter();
                    Hide();
                    StartUp.CallGridReport(true, int.Parse(txtNam.Text.Trim()), int.Parse(txtTuKy.Text.Trim()), int.Parse(txtDenKy.Text.Trim()),
                        filter,txtMaBPSD.Text,bool.Parse(cbMau_bc.Value.ToString()));
                }
                
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void gridMain_OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all text on focus lets typing replace the whole value.
            txtNam.SelectAll();
        }

        private void txtTuKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTuKy.SelectAll();
        }
        
        /// <summary>
        /// An empty from-period becomes the current month. For a value from 1 to 12, lblTuKyDes
        /// shows the start of that period for the entered year. Any other value leaves the label
        /// unchanged, so 13 changes nothing.
        /// </summary>
        private void txtTuKy_LostFocus(object sender, RoutedEventArgs e)
        {
            DateTime fromDate, toDate;
            if (string.IsNullOrEmpty(txtTuKy.Text.Trim().ToString()))
            {
                txtTuKy.Text = DateTime.Now.Month.ToString();
            }
            int tuKy;
            if (Int32.TryParse(txtTuKy.Text.Trim(), out tuKy) && tuKy > 0 && tuKy < 13)
            {
                fromDate = LorlaNor.NgayTC.StartOfPeriod(Convert.ToInt32(txtNam.Text.Trim()),Convert.ToInt32(txtTuKy.Text.Trim()));
                toDate = LorlaNor.NgayTC.EndOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtTuKy.Text.Trim()));
                lblTuKyDes.Text = fromDate.ToShortDateString();
            }
        }

        private void txtDenKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtDenKy.SelectAll();
        }

        /// <summary>
        /// Works like txtTuKy_LostFocus but shows the end of the period in lblDenKyDes.
        /// </summary>
        private void txtDenKy_LostFocus(object sender, RoutedEventArgs e)
        {
            DateTime fromDate, toDate;
            if (string.IsNullOrEmpty(txtDenKy.Text.Trim().ToString()))
            {
                txtDenKy.Text = DateTime.Now.Month.ToString();
            }
            int denKy;
            if (Int32.TryParse(txtDenKy.Text.Trim(), out denKy) && denKy > 0 && denKy < 13)
            {
                fromDate = LorlaNor.NgayTC.StartOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtDenKy.Text.Trim()));
                toDate = LorlaNor.NgayTC.EndOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtDenKy.Text.Trim()));
                lblDenKyDes.Text = toDate.ToShortDateString();
            }
        }
        private void txtLoaiCC_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // When M_LAN equals V the ten_loai column is shown, otherwise ten_loai2. With no
            // matched row the name is cleared.
            tblTenLoaiCC.Text = txtLoaiCC.RowResult == null ? "" : txtLoaiCC.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_loai" : "ten_loai2"].ToString();
        }

        private void txtMaBPSD_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Follows the same language rule, using ten_bpcc and ten_bpcc2.
            tblTenBPSD.Text = txtMaBPSD.RowResult == null ? "" : txtMaBPSD.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_bpcc" : "ten_bpcc2"].ToString();
        }
    }
}
