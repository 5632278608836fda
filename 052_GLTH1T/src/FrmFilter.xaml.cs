using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using SmReport;

namespace GLTH1T
{
    /// <summary>
    /// Filter of the account summary, after GLSO1FC's filter window: account, period, ledger
    /// accounts only (tk_sc), account level, unit and report form, handed to StartUp.CallReport.
    /// </summary>
    public partial class FrmFilter : FormFilter
    {
        public bool isFirstLoad = true;

        public FrmFilter()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            txttk_sc.Text = "0";
            if (!string.IsNullOrEmpty(txttk.Text.Trim()))
            {
                txttk.SearchInit();
                txttk_PreviewLostFocus(txttk, null);
            }
            txtngay_ct1.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            // 0 is the VND form and 1 the foreign-currency form, as listed in cbmau_bc.
            int mau_bc = Convert.ToInt16(cbmau_bc.Value.ToString());
            Hide();
            StartUp.CallReport(isFirstLoad, txttk.Text.Trim(), txtMaDVCS.Text.Trim(), tblten_tk.Text.Trim(), txtngay_ct1.Value, txtngay_ct2.Value,
                mau_bc, 0, txttk_sc.Text.Trim(), txtBac_tk.Text.Trim());
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private bool CheckValid()
        {
            if (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == "" || !txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(1885, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct1.Focus();
                return false;
            }
            if (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == "" || !txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(1900, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct2.Focus();
                return false;
            }
            if (Convert.ToDateTime(txtngay_ct1.Value) > Convert.ToDateTime(txtngay_ct2.Value))
            {
                ExMessageBox.Show(1910, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct1.Focus();
                return false;
            }
            return true;
        }

        private void txttk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txttk.RowResult == null) tblten_tk.Text = "";
            else tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
        }

        private void txttk_sc_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txttk_sc.Text.Trim() == "") txttk_sc.Text = "0";
            // Ledger accounts only leaves no account level to choose.
            txtBac_tk.IsEnabled = txttk_sc.Text.Trim() != "1";
            if (!txtBac_tk.IsEnabled) txtBac_tk.Text = "";
        }

        private void txtBac_tk_GotFocus(object sender, RoutedEventArgs e)
        {
            txtBac_tk.SelectAll();
        }
    }
}
