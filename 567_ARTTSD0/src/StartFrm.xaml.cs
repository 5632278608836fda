using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using LorlaNor;

namespace ARTTSD0
{
    /// <summary>
    /// Start window of the invoice opening balances: the voucher code, an optional date range,
    /// customer and unit, handed to StartUp.CallGridVoucher. An empty date is an open end
    /// (DateTime.MinValue / MaxValue, which CallGridVoucher sends as NULL).
    /// </summary>
    public partial class StartFrm : SmReport.FormFilter
    {
        public StartFrm()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            SysFunc.LoadIcon(this);
            txtMa_ct.Text = StartUp.M_MA_CT;
            txtMa_kh.Text = StartUp.M_MA_KH.Trim();
            txtMa_dvcs.Text = StartUp.M_MA_DVCS.Trim();
            txtMa_kh.SearchInit();
            txtMa_kh_PreviewLostFocus(txtMa_kh, null);
            txtMa_dvcs.SearchInit();
            txtMa_dvcs_PreviewLostFocus(txtMa_dvcs, null);
            txtNgay_ct1.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(2700, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return;
            }
            if (!txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(2700, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }
            if (!string.IsNullOrEmpty(txtMa_kh.Text.Trim()) && !txtMa_kh.CheckLostFocus()) return;
            if (!string.IsNullOrEmpty(txtMa_dvcs.Text.Trim()) && !txtMa_dvcs.CheckLostFocus()) return;

            StartUp.M_NGAY_CT_1 = IsEmpty(txtNgay_ct1.Value) ? DateTime.MinValue : Convert.ToDateTime(txtNgay_ct1.Value);
            StartUp.M_NGAY_CT_2 = IsEmpty(txtNgay_ct2.Value) ? DateTime.MaxValue : Convert.ToDateTime(txtNgay_ct2.Value);
            Hide();
            StartUp.CallGridVoucher(txtMa_ct.Text.Trim(), StartUp.M_NGAY_CT_1, StartUp.M_NGAY_CT_2, txtMa_kh.Text.Trim(), txtMa_dvcs.Text.Trim());
            Close();
        }

        private static bool IsEmpty(object value)
        {
            return value == null || value == DBNull.Value || string.IsNullOrEmpty(value.ToString());
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTen_kh.Text = txtMa_kh.RowResult == null ? "" : txtMa_kh.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString();
        }

        private void txtMa_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTen_dvcs.Text = txtMa_dvcs.RowResult == null ? "" : txtMa_dvcs.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_dvcs" : "ten_dvcs2"].ToString();
        }
    }
}
