using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using LorlaNor;

namespace ARCD3TG
{
    /// <summary>
    /// Filter of the report: account, period kind and count, start date, debit or credit side,
    /// customer, unit and report form. OK hands them to StartUp.CallGridVouchers; Ctrl+L in the
    /// browse shows the form again with isFirstLoad off.
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        public bool isFirstLoad = true;

        public FrmLoc()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            this.BindingSysObj = StartupBase.SysObj;
            txtSokyBc.Mask = "{double:2.0}";
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtTk.Text.Trim()))
            {
                txtTk.SearchInit();
                txtTk_PreviewLostFocus(null, null);
            }
            if (!string.IsNullOrEmpty(txtMa_kh.Text.Trim()))
            {
                txtMa_kh.SearchInit();
                txtMa_kh_PreviewLostFocus(null, null);
            }
            txtTk.IsFocus = true;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!CheckValid())
                return;

            Hide();
            StartUp.CallGridVouchers(isFirstLoad, TxtStartDateTime.Value, txtKieuBc.Value.ToString(), txtSokyBc.Text.Trim(),
                txtNoCo.Text.Trim(), GetStringCondition(), Convert.ToInt16(cbmau_bc.Value.ToString()));
        }

        /// <summary>
        /// The account is a prefix match (131 also takes 1311); customer and unit are prefix
        /// matches as well. Quotes in typed codes are doubled.
        /// </summary>
        public string GetStringCondition()
        {
            string vWhere = "tk LIKE '" + EscapeSql(txtTk.Text.Trim()) + "%'";
            if (!string.IsNullOrEmpty(txtMa_kh.Text.Trim()))
                vWhere += " AND ma_kh LIKE '" + EscapeSql(txtMa_kh.Text.Trim()) + "%'";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                vWhere += " AND ma_dvcs LIKE '" + EscapeSql(txtMaDVCS.Text.Trim()) + "%'";
            return vWhere;
        }

        /// <summary>
        /// Only the first failing check is shown and focused. The account must match a row,
        /// because the report header reads its names from txtTk.RowResult.
        /// </summary>
        private bool CheckValid()
        {
            bool check = true;
            if (check && txtTk.Text.Trim() == "")
            {
                ExMessageBox.Show(65, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                check = false;
                txtTk.IsFocus = true;
            }
            if (check && (!txtTk.CheckLostFocus() || txtTk.RowResult == null))
            {
                ExMessageBox.Show(70, StartupBase.SysObj, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                check = false;
                txtTk.IsFocus = true;
            }
            if (check && (TxtStartDateTime.Value == null || TxtStartDateTime.Value.ToString() == "" || !TxtStartDateTime.IsValueValid))
            {
                ExMessageBox.Show(85, StartupBase.SysObj, "Ngày bắt đầu không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                check = false;
                TxtStartDateTime.Focus();
            }
            int soky;
            if (check && (!int.TryParse(txtSokyBc.Text.Trim(), out soky) || soky <= 0))
            {
                ExMessageBox.Show(90, StartupBase.SysObj, "Số kỳ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                check = false;
                txtSokyBc.Focus();
            }
            return check;
        }

        private void txtKieuBc_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtKieuBc.Text == "") txtKieuBc.Value = 1;
            txtSokyBc_ValueChanged(null, null);
        }

        private void txtSokyBc_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Period-count caps by report kind, as in the family's other period reports:
            // 1 → 31, 2 → 4, 3 → 12, 4 → 4, 5 → 2.
            if (txtKieuBc.Text.Equals("1") && txtSokyBc.nValue > 31)
                txtSokyBc.Value = txtSokyBc.OldValue;
            else if (txtKieuBc.Text.Equals("2") && txtSokyBc.nValue > 4)
                txtSokyBc.Value = "4";
            else if (txtKieuBc.Text.Equals("3") && txtSokyBc.nValue > 12)
                txtSokyBc.Value = "12";
            else if (txtKieuBc.Text.Equals("4") && txtSokyBc.nValue > 4)
                txtSokyBc.Value = "4";
            else if (txtKieuBc.Text.Equals("5") && txtSokyBc.nValue > 2)
                txtSokyBc.Value = "2";
        }

        private void txtSokyBc_GotFocus(object sender, RoutedEventArgs e)
        {
            txtSokyBc.SelectAll();
        }

        private void txtNoCo_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty side falls back to debit.
            if (txtNoCo.Text.Trim() == "") txtNoCo.Text = "1";
        }

        private void txtTk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtTk.RowResult == null) lblTen_tk.Text = "";
            else lblTen_tk.Text = StartupBase.M_LAN == "V" ? txtTk.RowResult["ten_tk"].ToString().Trim() : txtTk.RowResult["ten_tk2"].ToString().Trim();
        }

        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_kh.RowResult == null) lblTen_kh.Text = "";
            else lblTen_kh.Text = StartupBase.M_LAN == "V" ? txtMa_kh.RowResult["ten_kh"].ToString().Trim() : txtMa_kh.RowResult["ten_kh2"].ToString().Trim();
        }

        private static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }
    }
}
