// Written for 506_Poctpn3 after 015_ARCTHD7's FrmARCTHD7Copy.xaml.cs; V_Copy reads ShowDialog() == true and ngay_ct.
using System;
using System.Windows;
using JalroTra;
using LorlaNor;
using SmVoucherLib;

namespace Poctpn3
{
    /// <summary>
    /// Asks the date of the copy (V_Copy): OK with a valid date after the closing date keeps it in
    /// ngay_ct and closes with DialogResult true.
    /// </summary>
    public partial class FrmPoctpn3Copy : Form
    {
        public static DateTime ngay_ct;

        public FrmPoctpn3Copy()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
        }

        private void FrmPoctpn3Copy_Loaded(object sender, RoutedEventArgs e)
        {
            txtNgay_ct_old.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
            txtNgay_ct_new.Value = DateTime.Now.Date;
            txtNgay_ct_new.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct_new.Value == null || txtNgay_ct_new.Value == DBNull.Value || !txtNgay_ct_new.IsValueValid)
            {
                ExMessageBox.Show(1320, "Ngày chứng từ mới không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct_new.Focus();
                return;
            }
            DateTime ngay = Convert.ToDateTime(txtNgay_ct_new.Value).Date;
            if (!SysFunc.CheckValidNgayKs(StartupBase.SysObj, ngay))
            {
                ExMessageBox.Show(1330, "Ngày chứng từ mới phải sau ngày khóa sổ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct_new.Focus();
                return;
            }
            ngay_ct = ngay;
            DialogResult = true;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
