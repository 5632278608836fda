/*
 * Dialog used when copying a voucher. It shows the selected voucher's date next to a new date that
 * defaults to today. On confirm it checks the new date for validity, then against the closing
 * date, then against the opening date, and only then stores it in the static ngay_ct and sets
 * DialogResult to true.
 */
using JalroTra;
using LorlaNor;
using SmVoucherLib;
using System;
using System.Windows;
// ReSharper disable All

namespace ARCTHD5
{
    /// <summary>
    /// Interaction logic for FrmArcthd5Copy.xaml
    /// </summary>
    public partial class FrmArcthd5Copy : Form
    {
        /// <summary>
        /// Static so the caller can read the chosen date after the dialog. Only a successful
        /// confirm writes it, and otherwise it keeps its earlier value.
        /// </summary>
        public static DateTime ngay_ct;
        #region Khoi tao

        public FrmArcthd5Copy()
        {
            InitializeComponent();
        }

        private void FrmCopy_Loaded(object sender, RoutedEventArgs e)
        {
            // The old date is read from the transaction table row at FrmArcthd5.iRow, so that
            // index must point at the voucher being copied.
            txtNgay_ct_old.Value = StartUpTrans.DsTrans.Tables[0].Rows[FrmArcthd5.iRow]["ngay_ct"];
            txtNgay_ct_new.Value = DateTime.Now.Date;

            txtNgay_ct_new.Focus();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            // Both an invalid entry and an empty (DBNull) value stop here, before the later checks
            // read dValue.
            if (!txtNgay_ct_new.IsValueValid || txtNgay_ct_new.Value == DBNull.Value)
            {
                ExMessageBox.Show(1150, "Ngày chứng từ mới không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct_new.Focus();
                txtNgay_ct_new.SelectAll();
            }
            else if (!SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct_new.dValue))
            {
                ExMessageBox.Show(1155, "Ngày hạch toán phải sau ngày khóa sổ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct_new.Focus();
            }
            else if (!SysFunc.CheckValidNgayMs(StartupBase.SysObj, txtNgay_ct_new.dValue))
            {
                ExMessageBox.Show(1160, "Ngày hạch toán phải sau ngày mở sổ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct_new.Focus();
            }
            else
            {
                // Only the date part is kept, and any time of day is dropped.
                ngay_ct = txtNgay_ct_new.dValue.Date;
                DialogResult = true;
            }


        }

        #endregion
    } // end class
}
