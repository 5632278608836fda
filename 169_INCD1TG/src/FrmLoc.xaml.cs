using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using SmReport;

namespace INCD1TG
{
    /// <summary>
    /// Filter of the balances by period: the start date, the period type (1 day, 2 week,
    /// 3 month, 4 quarter, 5 half year) and the number of periods, with the account, customer,
    /// unit and lookup-tab conditions that GetStringCondition joins for the procedure.
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        public bool isFirstLoad = true;
        // Upper bound of the period count for the chosen period type.
        private int max = 12;

        public FrmLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Command parameter 0 pre-fills the account.
            if (StartUp.Parameter != null && StartUp.Parameter.Length > 0)
                txtTk.Text = StartUp.Parameter[0];
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_CT00";
            txtTk.SearchInit();
            txtTk_PreviewLostFocus(txtTk, null);
            TxtStartDateTime.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            // Hidden, not closed: Ctrl+R and Ctrl+L read this form again.
            Hide();
            // The master browse has one layout (browse1), so the report form is 0.
            StartUp.CallGridVouchers(isFirstLoad, TxtStartDateTime.Value, txtKieuBc.Value.ToString().Trim(), txtSokyBc.Text.Trim(), GetStringCondition(), 0);
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>"1=1" and one "and ..." term per filled box, quotes doubled; codes match by prefix.</summary>
        public string GetStringCondition()
        {
            string result = "1=1";
            if (!string.IsNullOrEmpty(txtTk.Text.Trim()))
                result += " and tk like '" + txtTk.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtKh.Text.Trim()))
                result += " and ma_kh like '" + txtKh.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                result += " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                result += " and " + GridSearch.arrStrFilter[0];
            return result;
        }

        private bool CheckValid()
        {
            if (!TxtStartDateTime.IsValueValid || TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value
                || string.IsNullOrEmpty(TxtStartDateTime.Value.ToString()))
            {
                ExMessageBox.Show(85, StartupBase.SysObj, "Ngày bắt đầu không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return false;
            }
            int soKy;
            if (!int.TryParse(txtSokyBc.Text.Trim(), out soKy) || soKy < 1 || soKy > max)
            {
                ExMessageBox.Show(90, StartupBase.SysObj, "Số kỳ báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtSokyBc.Focus();
                return false;
            }
            if (!string.IsNullOrEmpty(txtTk.Text.Trim()) && !txtTk.CheckLostFocus())
            {
                ExMessageBox.Show(120, StartupBase.SysObj, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTk.IsFocus = true;
                return false;
            }
            return true;
        }

        private void txtKieuBc_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            switch (txtKieuBc.Value == null ? "" : txtKieuBc.Value.ToString())
            {
                case "1": max = 31; break;
                case "3": max = 12; break;
                case "5": max = 2; break;
                default: max = 4; break;
            }
            int soKy;
            if (int.TryParse(txtSokyBc.Text.Trim(), out soKy) && soKy > max)
                txtSokyBc.Value = max;
        }

        private void txtSokyBc_GotFocus(object sender, RoutedEventArgs e)
        {
            txtSokyBc.SelectAll();
        }

        private void txtSokyBc_LostFocus(object sender, RoutedEventArgs e)
        {
            int soKy;
            if (!int.TryParse(txtSokyBc.Text.Trim(), out soKy) || soKy < 1) txtSokyBc.Value = 1;
            else if (soKy > max) txtSokyBc.Value = max;
        }

        private void txtTk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTen_tk.Text = txtTk.RowResult == null ? "" : txtTk.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }

        private void txtKh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTen_Kh.Text = txtKh.RowResult == null ? "" : txtKh.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString();
        }
    }
}
