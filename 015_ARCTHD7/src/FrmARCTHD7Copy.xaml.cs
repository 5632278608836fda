// Written for 015_ARCTHD7 from 405_ARCTHD4's FrmARCTHD1Copy.xaml.cs (the same family's built sibling), renamed to this part.
using System;
using System.Windows;
using JalroTra;
using LorlaNor;
using SmVoucherLib;

namespace ARCTHD7
{
    /// <summary>
    /// Asks the date of the copy (V_Copy): OK with a valid date after the closing date keeps it
    /// in ngay_ct and sets isCopy, which the Closed handler of the voucher reads.
    /// </summary>
    public partial class FrmARCTHD7Copy : Form
    {
        public static DateTime ngay_ct;
        public bool isCopy = false;

        public FrmARCTHD7Copy()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
        }

        private void FrmARCTHD7Copy_Loaded(object sender, RoutedEventArgs e)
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
            isCopy = true;
            Close();
        }
    }
}
