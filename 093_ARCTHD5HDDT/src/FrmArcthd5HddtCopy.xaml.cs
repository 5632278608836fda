using System;
using System.Windows;
using JalroTra;
using LorlaNor;
using SmVoucherLib;

namespace ARCTHD5_HDDT
{
    /// <summary>
    /// Asks the date of the copy V_Copy makes of the current invoice. After the dialog closes,
    /// isCopy tells whether the user confirmed, and the static ngay_ct holds the new date.
    /// </summary>
    public partial class FrmArcthd5HddtCopy : Form
    {
        public static DateTime ngay_ct;
        public bool isCopy = false;

        public FrmArcthd5HddtCopy()
        {
            InitializeComponent();
        }

        private void FrmCopy_Loaded(object sender, RoutedEventArgs e)
        {
            // The date of the invoice shown (the row at FrmArcthd5Hddt.iRow).
            txtNgay_ct_old.Value = StartUpTrans.DsTrans.Tables[0].Rows[FrmArcthd5Hddt.iRow]["ngay_ct_ndvf"];
            txtNgay_ct_new.Value = DateTime.Now.Date;
            txtNgay_ct_new.Focus();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            if (!txtNgay_ct_new.IsValueValid || txtNgay_ct_new.Value == DBNull.Value)
            {
                ExMessageBox.Show(1150, StartupBase.SysObj, "Ngày chứng từ mới không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct_new.Focus();
                return;
            }
            if (!SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct_new.dValue))
            {
                ExMessageBox.Show(1155, StartupBase.SysObj, "Ngày hạch toán phải sau ngày khóa sổ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct_new.Focus();
                return;
            }
            if (!SysFunc.CheckValidNgayMs(StartupBase.SysObj, txtNgay_ct_new.dValue))
            {
                ExMessageBox.Show(1160, StartupBase.SysObj, "Ngày hạch toán phải sau ngày mở sổ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct_new.Focus();
                return;
            }
            ngay_ct = txtNgay_ct_new.dValue.Date;
            isCopy = true;
            Close();
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            isCopy = false;
            Close();
        }
    }
}
