/*
 * Collects the filter for an account report and launches it. On load, it pre-fills the account
 * from the second ';'-separated part of the command parameter and connects GridSearch to the
 * system object and table list. OK validates the dates and the account, builds a SQL WHERE
 * fragment, hides the form and passes the dates, filter, account names, counterpart accounts and
 * template flag to StartUp.CallGridReport. Counterpart accounts are chosen in a DanhSachTk dialog:
 * the text box value goes in, and the dialog's result is read back when it closes.
 */
using System;
using System.Windows;
using Infragistics.Windows.Editors;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using System.Windows.Input;

namespace APCD1LK
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc
    {
        public bool isFirstLoad = true;
        public string no_co = "*";
        /// <summary>
        /// Kept in a field so the Closed handler can read the dialog's strAccounts.
        /// </summary>
        DanhSachTk oDsTk_du;
        public FrmLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }

        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            //Tài khoản chi tiết
            if ((StartUp.commandInfo["parameter"].ToString().Trim()).Split(';').Length > 1)
                txtTaiKhoan.Text = (StartUp.commandInfo["parameter"].ToString().Trim()).Split(';')[1];

            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.tableList;

            txtTaiKhoan.SearchInit();
            // Called with null arguments only to fill the account name label after the pre-fill.
            txtTaiKhoan_PreviewLostFocus(null ,null);
            txtCTTuNgay.Focus();
            // The previous date starts equal to the from-date.
            txtCTNgayTruoc.Value = txtCTTuNgay.Value;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, focusing the offending control and
        /// returning false.
        /// </summary>
        public bool validateInput()
        {
            if (string.IsNullOrEmpty(txtCTTuNgay.Text) || !txtCTTuNgay.IsValueValid)
            {
                ExMessageBox.Show(22, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtCTTuNgay.Focus();
                return false;
            }
            if (string.IsNullOrEmpty(txtCTDenNgay.Text) || !txtCTDenNgay.IsValueValid)
            {
                ExMessageBox.Show(24, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtCTDenNgay.Focus();
                return false;
            }
            if (Convert.ToDateTime(txtCTTuNgay.Value) > Convert.ToDateTime(txtCTDenNgay.Value))
            {
                ExMessageBox.Show(15, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtCTTuNgay.Focus(); txtCTTuNgay.SelectAll();
                return false;
            }
            // Only the from-date's year is range-checked against 1900 to 2078; the earlier
            // comparison keeps the to-date at or after it.
            if (Convert.ToDateTime(txtCTTuNgay.Value).Year < 1900 || Convert.ToDateTime(txtCTTuNgay.Value).Year > 2078)
            {
                ExMessageBox.Show(20, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtCTTuNgay.Focus();
                return false;
            }
            // Re-run so that RowResult reflects the typed text before it is tested.
            txtTaiKhoan.SearchInit();
            if (txtTaiKhoan.RowResult == null || txtTaiKhoan.Text == "")
            {
                ExMessageBox.Show(27, StartupBase.SysObj, "Chưa vào tài khoản!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTaiKhoan.IsFocus = true;
                return false;
            }
               
            return true;
        }
        public string getCondition()
        {
            // Always the neutral " 1=1 ".
            string str_Condition = " 1=1 ";
            return str_Condition;
        }
        public string getFilter()
        {
            string str_Filter = " 1=1 ";
            // Must run before arrStrFilter is read, because it fills that array.
            this.GridSearch._GenerateSQLString();
            Object[] arrStrFilter = GridSearch.arrStrFilter;
            if (arrStrFilter != null)
            {
                if (!String.IsNullOrEmpty((String)arrStrFilter[0]))
                {
                    str_Filter = str_Filter + " and " + GridSearch.arrStrFilter[0];
                }

                // These prefix matches are added only when arrStrFilter is non-null, and quotes
                // are doubled. For example, unit "A1" and account "111" give " 1=1  and ma_dvcs
                // like 'A1%' and tk like '111%'".
                if (!string.IsNullOrEmpty(txtMDVCS.Text.Trim())) str_Filter += " and ma_dvcs like '" + txtMDVCS.Text.Trim().Replace("'", "''") + "%'";
                if (!string.IsNullOrEmpty(txtTaiKhoan.Text.Trim())) str_Filter += " and tk like '" + txtTaiKhoan.Text.Trim().Replace("'", "''") + "%'";
            }
            return str_Filter;
        }

        /// <summary>
        /// Strings are quoted with embedded quotes doubled (ab'c becomes 'ab''c'), dates become
        /// 'yyyyMMdd', and any other value is quoted through its string form.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string val = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    val = string.Format("'{0}'", ((string)value).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    val = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    val = string.Format("'{0}'", value);
                    break;

            }
            return val;
        }


        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // validateInput guarantees RowResult is non-null, so the ten_tk and ten_tk2 reads
                // below are reached only with a matched account.
                if (validateInput())
                {
                    string strFilter = getFilter();
                    Hide();
                    // cbMau_bc.Value must read "True" or "False" for bool.Parse. Any exception
                    // here is logged rather than rethrown.
                    StartUp.CallGridReport(isFirstLoad, txtCTTuNgay.Value, txtCTDenNgay.Value, txtCTNgayTruoc.Value, strFilter, txtTaiKhoan.Text.Trim(), txtTaiKhoan.RowResult["ten_tk"].ToString().Trim(), txtTaiKhoan.RowResult["ten_tk2"].ToString().Trim(),txttkdoiung.Text.Trim(), "2", bool.Parse(cbMau_bc.Value.ToString()));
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

        private void txtTaiKhoan_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Shows ten_tk when the language is "V", otherwise ten_tk2, and clears the label when
            // no account matched.
            lbltenTk.Text = txtTaiKhoan.RowResult == null ? "" : txtTaiKhoan.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }

        private void btndstk_du_Click(object sender, RoutedEventArgs e)
        {
            // A new dialog is created each time, pre-checked from the current counterpart text.
            oDsTk_du = new DanhSachTk();
            oDsTk_du.strAccounts = txttkdoiung.Text.Trim();
            oDsTk_du.Closed += new EventHandler(oDsTk_du_Closed);
            oDsTk_du.ShowDialog();
        }
        void oDsTk_du_Closed(object sender, EventArgs e)
        {
            txttkdoiung.Text = oDsTk_du.strAccounts;
        }

        private void txtCTNgayTruoc_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtCTNgayTruoc.Text.Trim()))
            {
                // An emptied previous date falls back to the from-date.
                txtCTNgayTruoc.Value = txtCTTuNgay.Value;
            }
        }
    }
}
