using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using SmReport;
using SmErrorLib;
using Infragistics.Windows.Editors;

namespace COPHITH1_COL
{
    /// <summary>
    /// Filter window of the cost-by-column report, the one of its sibling COdynamicTH1COL (same
    /// QueryData contract less the report kind) with this module's cost centre (txtmabpht, also
    /// read by StartUp on refresh) in place of the report-kind box.
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        #region Bien phuc tra Loc
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtTkKoGT.SearchInit();
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_CT00";// Table list ở đây.            
            TxtStartDateTime.Focus();
            // The launch "parameter" value prefills the excluded-account box.
            txtTkKoGT.Text = StartUp.CommandInfo["parameter"].ToString();
        }
        #endregion

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // Format checks come before null checks, and both before the date cast below, so
                // the cast only sees real dates. Each failure focuses its box and stops.
                if (!(bool)TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(3550, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                else if (!(bool)TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(3555, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                else if (TxtStartDateTime.Value == DBNull.Value || TxtStartDateTime.Value == null)
                {
                    ExMessageBox.Show(3560, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                else if (TxtEndDateTime.Value == DBNull.Value || TxtEndDateTime.Value == null)
                {
                    ExMessageBox.Show(3565, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                else if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(3575, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                else if (string.IsNullOrEmpty(txtAccount.Text.Trim()))
                {
                    ExMessageBox.Show(3580, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtAccount.Focus();
                    return;
                }

                bool IsTotalRow = true;

                // Template "1" turns off the total row.
                if (cbMauBaoCao2.Value.ToString().Equals("1"))
                    IsTotalRow = false;

                // A failed parse sets iNoCo to 0, not 1, so "x" gives 0.
                int iNoCo = 1; int.TryParse(cbNoCo.Value.ToString(), out iNoCo);
                string Account = txtAccount.Text.Trim();
                string Acc_GT = txtTkKoGT.Text.Trim();

                string strAdvFilter = GetAdvFilter();
                if (string.IsNullOrEmpty(strAdvFilter)) { strAdvFilter = " 1=1 "; }
                if (!string.IsNullOrEmpty(txtmabpht.Text.Trim()))
                    strAdvFilter += " AND ma_bpht like '" + txtmabpht.Text.Trim().Replace("'", "''") + "%'";
                this.Hide();
                StartUp.QueryData(isFirstLoad, Account, cbTinhGT.Value, Acc_GT, iNoCo, lblNameAccount.Text, txtMaDVCS.Text, TxtStartDateTime.Value, TxtEndDateTime.Value, (txtNhom.Value ?? "").ToString(), strAdvFilter, IsTotalRow);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Unlike the OK handler, this returns null when there is no condition.
        /// </summary>
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void txtAccount_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtAccount.Text.Trim()) && txtAccount.RowResult != null)
                lblNameAccount.Text = txtAccount.RowResult[StartupBase.M_LAN.Trim().ToUpper().Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
            else
                lblNameAccount.Text = "";
        }

        private void txtmabpht_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtmabpht.Text.Trim()) && txtmabpht.RowResult != null)
                lbltenbpht.Text = txtmabpht.RowResult[StartupBase.M_LAN.Trim().ToUpper().Equals("V") ? "ten_bpht" : "ten_bpht2"].ToString();
            else
                lbltenbpht.Text = "";
        }

        public string GetAdvFilter()
        {
            GridSearch._GenerateSQLString();
            string strAdvFilter = GridSearch.arrStrFilter[0];
            return strAdvFilter;
        }

        private void txtTkKoGT_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The name column follows the language: "V" uses ten_tk, others ten_tk2. The name is
            // cleared when the box is empty or has no matching row.
            if (!string.IsNullOrEmpty(txtTkKoGT.Text.Trim()) && txtTkKoGT.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                    lblTenTkKoGT.Text = txtTkKoGT.RowResult["ten_tk"].ToString();
                else
                    lblTenTkKoGT.Text = txtTkKoGT.RowResult["ten_tk2"].ToString();
            }
            else
                lblTenTkKoGT.Text = "";
        }

        private void txtNoCo_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank side falls back to "1".
            if (string.IsNullOrEmpty(cbNoCo.Text.Trim())) cbNoCo.Text = "1";
        }

        private void cbTinhGT_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank value falls back to "1".
            if (string.IsNullOrEmpty(cbTinhGT.Text.Trim())) cbTinhGT.Text = "1";
        }

        private void cbTinhGT_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // This handler can run during InitializeComponent before txtTkKoGT exists, hence the
            // null check. The excluded-account box is enabled only when the value is "1".
            if (txtTkKoGT != null) txtTkKoGT.IsEnabled = cbTinhGT.Text == "1";
        }
    }
}
