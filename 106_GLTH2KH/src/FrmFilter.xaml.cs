namespace GLTH2KH
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using SmReport;
    using JalroTra;

    /// <summary>
    /// Filter window of the account summary by customer, in the pattern of GLBK2KH's filter: the
    /// account, the side (*, 1 debit, 2 credit), the period, the unit, the layout and the search
    /// grid. OK hides the window and hands the values to StartUp.CallReport; Cancel closes it.
    /// </summary>
    public partial class FrmFilter : FormFilter
    {
        public bool isFirstLoad = true;
        /// <summary>The report groups by customer (type 3), as CTRL_R in the StartUp does.</summary>
        public string loai_bc = "3";

        public FrmFilter()
        {
            InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
            this.DisplayLanguage = StartupBase.M_LAN;
            // The command's parameter names the account first.
            if (StartUp.Parameter != null && StartUp.Parameter.Length > 0)
                txttk.Text = StartUp.Parameter[0];
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txttk.Text.Trim()))
            {
                txttk.SearchInit();
                txttk_PreviewLostFocus(null, null);
            }
            txtghi_no_co.Text = "*";
            txtngay_ct1.Value = Convert.ToDateTime(BindingSysObj.GetSysVar("M_NGAY_CT1"));
            txtngay_ct2.Value = Convert.ToDateTime(BindingSysObj.GetSysVar("M_NGAY_CT2"));
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
            txttk.IsFocus = true;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            int mau_bc = Convert.ToInt16(cbmau_bc.Value);
            string condition = GetStringCondition();
            string ten_tk2 = txttk.RowResult == null ? "" : txttk.RowResult["ten_tk2"].ToString();
            // Hide, not Close: CTRL_L shows the same window again.
            this.Hide();
            StartUp.CallReport(isFirstLoad, txtngay_ct1.Value, txtngay_ct2.Value, txttk.Text, tblten_tk.Text, ten_tk2, condition, loai_bc, mau_bc, txtghi_no_co.Text.Trim());
        }

        /// <summary>
        /// "1=1" plus the unit (prefix, quotes doubled), the side when 1 or 2, and the search
        /// grid's first clause.
        /// </summary>
        public string GetStringCondition()
        {
            string strReturn = "1=1";
            if (!string.IsNullOrEmpty(txtMa_dvcs.Text))
                strReturn += " and ma_dvcs LIKE '" + txtMa_dvcs.Text.Trim().Replace("'", "''") + "%'";
            if (txtghi_no_co.Text.Trim().Equals("1")) strReturn += " and ps_no<>0 ";
            else if (txtghi_no_co.Text.Trim().Equals("2")) strReturn += " and ps_co<>0 ";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                strReturn += " and " + GridSearch.arrStrFilter[0];
            return strReturn;
        }

        /// <summary>
        /// Both dates valid and in order, and an account that matches its lookup; the first
        /// failure shows its message and takes focus.
        /// </summary>
        private bool CheckValid()
        {
            if (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == "" || !txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(45, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct1.Focus();
                return false;
            }
            if (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == "" || !txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(60, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct2.Focus();
                return false;
            }
            if ((DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
            {
                ExMessageBox.Show(70, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
                return false;
            }
            if (txttk.Text.Trim() == "")
            {
                ExMessageBox.Show(75, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txttk.IsFocus = true;
                return false;
            }
            if (!txttk.CheckLostFocus())
            {
                ExMessageBox.Show(80, StartupBase.SysObj, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txttk.IsFocus = true;
                return false;
            }
            return true;
        }

        private void txttk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txttk.RowResult == null) tblten_tk.Text = "";
            else tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
        }

        private void txtghi_no_co_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtghi_no_co.Text.Trim() == "") txtghi_no_co.Text = "*";
        }
    }
}
