using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;

namespace Glcd3
{
    /// <summary>
    /// Filter of the account balance by periods: account (M_TK), period kind and count, start
    /// date, unit, report form (M_MAU_BC_NT) and the search grid. ShowDialog answers whether OK
    /// completed; the form is hidden, not closed, so Ctrl+L in the browse can show it again.
    /// </summary>
    public partial class Glcd3Loc : SmReport.FormFilter
    {
        bool bResult = false;

        public Glcd3Loc()
        {
            InitializeComponent();
            txtSokyBc.Mask = "{double:2.0}";
        }

        /// <summary>
        /// The "@Advance" of the query: the account as a prefix, the unit as a prefix and the
        /// search grid's condition. The procedure has no account parameter of its own.
        /// </summary>
        public string AdvanceFilter
        {
            get
            {
                string filter = "tk LIKE '" + txtTk.Text.Trim().Replace("'", "''") + "%'";
                if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                    filter += " AND ma_dvcs LIKE '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
                GridSearch._GenerateSQLString();
                if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                    filter += " AND " + GridSearch.arrStrFilter[0];
                return filter;
            }
        }

        /// <summary>
        /// Returns true only when OK passed its checks; Cancel or closing gives false.
        /// </summary>
        public new bool ShowDialog()
        {
            bResult = false;
            base.ShowDialog();
            return bResult;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            base.OnClosing(e);
            Hide();
        }

        private void FrmGlcd3Loc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = this.BindingSysObj;
            GridSearch.filterID = "Glcd3";
            GridSearch.tableList = "ct00";
            if (TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
                TxtStartDateTime.Value = M_NGAY_CT1;
            txtTk.SearchInit();
            txtTk_PreviewLostFocus(null, null);
            txtTk.IsFocus = true;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtTk.Text.Trim() == "")
            {
                ExMessageBox.Show(65, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTk.IsFocus = true;
                return;
            }
            if (!txtTk.CheckLostFocus())
            {
                ExMessageBox.Show(70, StartupBase.SysObj, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTk.IsFocus = true;
                return;
            }
            if (TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value || !TxtStartDateTime.IsValueValid)
            {
                ExMessageBox.Show(75, StartupBase.SysObj, "Ngày bắt đầu không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return;
            }
            if (txtSokyBc.nValue <= 0)
            {
                ExMessageBox.Show(80, StartupBase.SysObj, "Số kỳ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtSokyBc.Focus();
                return;
            }
            M_MAU_BC_NT = Convert.ToInt32(cbmau_bc.Value);
            bResult = true;
            Hide();
        }

        private void txtTk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTen_tk.Text = txtTk.RowResult == null ? "" : txtTk.RowResult[StartupBase.M_LAN == "V" ? "ten_tk" : "ten_tk2"].ToString();
        }

        private void txtKieuBc_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtKieuBc.Text == "") txtKieuBc.Value = 1;
            txtSokyBc_ValueChanged(null, null);
        }

        private void txtSokyBc_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Period-count caps by kind, as in the family's other period reports:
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
    }
}
