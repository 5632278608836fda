using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using LorlaNor;
using SmErrorLib;
using SmReport;

namespace ARCD1LK
{
    /// <summary>
    /// Filter window of the cumulative receivable report: account, debit/credit side, contra
    /// accounts, the period and the prior date, the unit and the report layout. OK hides the window
    /// and hands the values to StartUp.CallGridReport; CTRL_L in the browse shows it again.
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        public bool isFirstLoad = true;
        DanhSachTk oDsTk_du;

        public FrmLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }

        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            // The command's parameter is "groupcol;account": a preset account fills the box.
            string[] param = StartUp.commandInfo["parameter"].ToString().Trim().Split(';');
            if (param.Length > 1)
                txtTaiKhoan.Text = param[1];

            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.tableList;

            txtTaiKhoan.SearchInit();
            txtTaiKhoan_PreviewLostFocus(null, null);

            txtCTTuNgay.Value = Convert.ToDateTime(BindingSysObj.GetSysVar("M_NGAY_CT1"));
            txtCTDenNgay.Value = Convert.ToDateTime(BindingSysObj.GetSysVar("M_NGAY_CT2"));
            txtCTNgayTruoc.Value = txtCTTuNgay.Value;
            txtCTTuNgay.Focus();
        }

        /// <summary>
        /// Both dates must be valid and in order, the start year within 1900-2078, and the account
        /// must match a row of its lookup. The first failure shows its message and takes focus.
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
            if (Convert.ToDateTime(txtCTTuNgay.Value).Year < 1900 || Convert.ToDateTime(txtCTTuNgay.Value).Year > 2078)
            {
                ExMessageBox.Show(20, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtCTTuNgay.Focus();
                return false;
            }
            txtTaiKhoan.SearchInit();
            if (txtTaiKhoan.RowResult == null || txtTaiKhoan.Text == "")
            {
                ExMessageBox.Show(27, StartupBase.SysObj, "Chưa vào tài khoản!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTaiKhoan.IsFocus = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// " 1=1 " plus the search grid's clause, the unit and the account (prefix match, quotes
        /// doubled).
        /// </summary>
        public string getFilter()
        {
            string str_Filter = " 1=1 ";
            GridSearch._GenerateSQLString();
            object[] arrStrFilter = GridSearch.arrStrFilter;
            if (arrStrFilter != null && !string.IsNullOrEmpty((string)arrStrFilter[0]))
                str_Filter += " and " + arrStrFilter[0];
            if (!string.IsNullOrEmpty(txtMDVCS.Text.Trim()))
                str_Filter += " and ma_dvcs like '" + txtMDVCS.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtTaiKhoan.Text.Trim()))
                str_Filter += " and tk like '" + txtTaiKhoan.Text.Trim().Replace("'", "''") + "%'";
            return str_Filter;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (validateInput())
                {
                    string strFilter = getFilter();
                    Hide();
                    // cbMau_bc holds "True" for layout 1 (the *browse1 templates) and "False" for
                    // layout 2; txtPS gives the side, 1 debit or 2 credit.
                    StartUp.CallGridReport(isFirstLoad, txtCTTuNgay.Value, txtCTDenNgay.Value, txtCTNgayTruoc.Value, strFilter,
                        txtTaiKhoan.Text.Trim(), txtTaiKhoan.RowResult["ten_tk"].ToString().Trim(), txtTaiKhoan.RowResult["ten_tk2"].ToString().Trim(),
                        txttkdoiung.Text.Trim(), txtPS.Text.Trim(), bool.Parse(cbMau_bc.Value.ToString()));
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
            lbltenTk.Text = txtTaiKhoan.RowResult == null ? "" : txtTaiKhoan.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }

        private void txtPS_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty side falls back to "1", the debit side, so CallGridReport's int.Parse gets a digit.
            if (string.IsNullOrEmpty(txtPS.Text))
                txtPS.Text = "1";
        }

        private void btndstk_du_Click(object sender, RoutedEventArgs e)
        {
            oDsTk_du = new DanhSachTk();
            oDsTk_du.DisplayLanguage = StartupBase.M_LAN;
            oDsTk_du.BindingSysObj = StartupBase.SysObj;
            oDsTk_du.strAccounts = txttkdoiung.Text.Trim();
            oDsTk_du.Closed += oDsTk_du_Closed;
            oDsTk_du.ShowDialog();
        }

        void oDsTk_du_Closed(object sender, EventArgs e)
        {
            txttkdoiung.Text = oDsTk_du.strAccounts;
        }

        private void txtCTNgayTruoc_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // An emptied prior date falls back to the start date.
            if (string.IsNullOrEmpty(txtCTNgayTruoc.Text.Trim()))
                txtCTNgayTruoc.Value = txtCTTuNgay.Value;
        }
    }
}
