using System;
using System.Windows;
using JalroTra;

namespace SmVoucherLib
{
    /// <summary>
    /// Asks the period of the vouchers a voucher module loads: from and to date, starting from the
    /// session's M_NGAY_CT1 and M_NGAY_CT2. After ShowDialog, IsOK tells whether the user chose
    /// one, and M_NGAY_CT1 / M_NGAY_CT2 hold it.
    /// </summary>
    public partial class SelectTime
    {
        public bool IsOK = false;
        public object M_NGAY_CT1;
        public object M_NGAY_CT2;

        public SelectTime()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            if (StartupBase.SysObj != null)
            {
                txtNgay_ct1.Value = StartupBase.SysObj.GetSysVar("M_NGAY_CT1");
                txtNgay_ct2.Value = StartupBase.SysObj.GetSysVar("M_NGAY_CT2");
            }
            txtNgay_ct1.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!txtNgay_ct1.DateValue.HasValue)
            {
                ExMessageBox.Show(StartupBase.SysObj, "Từ ngày không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                txtNgay_ct1.Focus();
                return;
            }
            if (!txtNgay_ct2.DateValue.HasValue || txtNgay_ct2.DateValue.Value < txtNgay_ct1.DateValue.Value)
            {
                ExMessageBox.Show(StartupBase.SysObj, "Đến ngày không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                txtNgay_ct2.Focus();
                return;
            }
            M_NGAY_CT1 = txtNgay_ct1.DateValue.Value.Date;
            M_NGAY_CT2 = txtNgay_ct2.DateValue.Value.Date;
            IsOK = true;
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            IsOK = false;
            Close();
        }
    }
}
