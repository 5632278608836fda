using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using SmErrorLib;

namespace ARSO2M
{
    /// <summary>
    /// Filter of the receivables reconciliation book: dates, account, customer, unit and report
    /// form. OK puts tbInfo for the printed header and hands the values to
    /// StartUp.CallGridVouchers; Ctrl+L in the browse shows the form again with isFirstLoad off.
    /// Criteria as in the v4 twin ARSO2MKH's FrmLoc.
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        public bool isFirstLoad = true;

        public FrmLoc()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            BindingSysObj = StartupBase.SysObj;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtAccount.Text.Trim()))
            {
                txtAccount.SearchInit();
                txtAccount_PreviewLostFocus(null, null);
            }
            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()))
            {
                txtCustomer.SearchInit();
                txtCustomer_PreviewLostFocus(null, null);
            }
            txtAccount.IsFocus = true;
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is XamComboEditor) return true;
            return base.IsEnterToPassObject(sender);
        }

        private void txtAccount_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtAccount.Text.Trim()) && txtAccount.RowResult != null)
                lblNameAccount.Text = txtAccount.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
            else lblNameAccount.Text = "";
        }

        private void txtCustomer_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()) && txtCustomer.RowResult != null)
                lblNameCustomer.Text = txtCustomer.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString();
            else lblNameCustomer.Text = "";
        }

        /// <summary>
        /// Dates, then account, then customer; the first failure shows its message and keeps the
        /// dialog open. The customer must match a row: the browse title and Ctrl+R read its name.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!TxtStartDateTime.IsValueValid || TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
                {
                    ExMessageBox.Show(2200, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (!TxtEndDateTime.IsValueValid || TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
                {
                    ExMessageBox.Show(2205, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(2225, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (string.IsNullOrEmpty(txtAccount.Text.Trim()))
                {
                    ExMessageBox.Show(2230, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtAccount.IsFocus = true;
                    return;
                }
                if (!txtAccount.CheckLostFocus())
                {
                    ExMessageBox.Show(2235, StartupBase.SysObj, "Tài khoản công nợ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtAccount.IsFocus = true;
                    return;
                }
                txtCustomer.SearchInit();
                if (string.IsNullOrEmpty(txtCustomer.Text.Trim()) || txtCustomer.RowResult == null)
                {
                    ExMessageBox.Show(2240, StartupBase.SysObj, "Mã khách hàng không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtCustomer.IsFocus = true;
                    return;
                }

                txtAccount.SearchInit();
                // tbInfo carries the dates, account and customer for the printed header; a rerun
                // replaces the one added before.
                if (StartUp.DataSourceReport.Tables.Contains("tbInfo")) StartUp.DataSourceReport.Tables.Remove("tbInfo");
                DataTable dt = new DataTable("tbInfo");
                dt.Columns.Add("StartDateTime");
                dt.Columns.Add("EndDateTime");
                dt.Columns.Add("tk");
                dt.Columns.Add("ten_tk");
                dt.Columns.Add("ten_tk2");
                dt.Columns.Add("ma_kh");
                dt.Columns.Add("ten_kh");
                dt.Columns.Add("ten_kh2");
                dt.Columns.Add("Ma_nt0");
                dt.Rows.Add(TxtStartDateTime.Text, TxtEndDateTime.Text,
                            txtAccount.Text.Trim(),
                            txtAccount.RowResult == null ? "" : txtAccount.RowResult["ten_tk"].ToString(),
                            txtAccount.RowResult == null ? "" : txtAccount.RowResult["ten_tk2"].ToString(),
                            txtCustomer.Text.Trim(), txtCustomer.RowResult["ten_kh"].ToString(), txtCustomer.RowResult["ten_kh2"].ToString(),
                            StartUp.M_ma_nt0);
                StartUp.DataSourceReport.Tables.Add(dt);

                // Form "1" (foreign currency) is kind 2 in StartUp; any other is kind 1.
                bool kind = !cbMauBaoCao2.Value.ToString().Equals("1");
                Hide();
                StartUp.CallGridVouchers(isFirstLoad, txtAccount.Text.Trim(), txtCustomer.Text.Trim(), lblNameCustomer.Text.Trim(),
                    txtma_dvcs.Text.Trim(), TxtStartDateTime.Value, TxtEndDateTime.Value, kind);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
