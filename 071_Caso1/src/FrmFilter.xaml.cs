using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;

namespace Caso1
{
    /// <summary>
    /// Filter of the cash book: account, dates, opening date, unit and report form. OK hands the
    /// values to StartUp.CallReport; Ctrl+L in the browse shows the form again with isFirstLoad off.
    /// </summary>
    public partial class FrmFilter : SmReport.FormFilter
    {
        public bool isFirstLoad = true;

        public FrmFilter()
        {
            InitializeComponent();
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txttk.Text.Trim()))
            {
                txttk.SearchInit();
                if (txttk.RowResult != null)
                    tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
            }
            // The opening date starts equal to the from-date.
            txtngay_ms.dValue = txtngay_ct1.dValue;
            txttk.IsFocus = true;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!CheckValid())
                return;

            Hide();

            string ten_tk2 = "";
            if (txttk.RowResult != null)
                ten_tk2 = txttk.RowResult["ten_tk2"].ToString();

            // 0 is the VND form and 1 the foreign-currency form, as listed in cbmau_bc.
            int mau_bc = Convert.ToInt16(cbmau_bc.Value.ToString());

            StartUp.CallReport(isFirstLoad, txttk.Text.Trim(), tblten_tk.Text.Trim(), ten_tk2,
                txtngay_ct1.Value, txtngay_ct2.Value, mau_bc, txtngay_ms.Value, txtMa_dvcs.Text.Trim());
        }

        /// <summary>
        /// Only the first failing check is shown and focused.
        /// </summary>
        private bool CheckValid()
        {
            bool valid = true;
            if (valid && txttk.Text.Trim() == "")
            {
                ExMessageBox.Show(1085, StartupBase.SysObj, "Chưa vào tài khoản!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                txttk.IsFocus = true;
            }
            if (valid && !txttk.CheckLostFocus())
            {
                ExMessageBox.Show(1090, StartupBase.SysObj, "Tài khoản không hợp lệ!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                txttk.IsFocus = true;
            }
            if (valid && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == "" || !txtngay_ct1.IsValueValid))
            {
                ExMessageBox.Show(1095, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                txtngay_ct1.Focus();
            }
            if (valid && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == "" || !txtngay_ct2.IsValueValid))
            {
                ExMessageBox.Show(1110, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                txtngay_ct2.Focus();
            }
            if (valid && Convert.ToDateTime(txtngay_ct1.Value) > Convert.ToDateTime(txtngay_ct2.Value))
            {
                ExMessageBox.Show(1120, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                txtngay_ct1.Focus();
            }
            if (valid && !txtngay_ms.IsValueValid)
            {
                ExMessageBox.Show(1125, StartupBase.SysObj, "Ngày mở sổ không hợp lệ!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                txtngay_ms.Focus();
            }
            return valid;
        }

        private void txttk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txttk.RowResult == null) tblten_tk.Text = "";
            else tblten_tk.Text = StartupBase.M_LAN == "V" ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
        }

        private void txtngay_ct1_LostFocus(object sender, RoutedEventArgs e)
        {
            // Keeps the opening date no later than the from-date.
            if (txtngay_ms.dValue > txtngay_ct1.dValue) txtngay_ms.dValue = txtngay_ct1.dValue;
        }
    }
}
