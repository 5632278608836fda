/*
 * Asks for a new voucher date for a copy: on load it shows the date of the transaction row chosen
 * by FrmINSOCTPND.iRow beside today's date. On OK the new date must pass every check in turn
 * before DialogResult is set. The date is then left in the static ngay_ct for the caller.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using LorlaNor;
using SmVoucherLib;
using System;
using System.Windows;

namespace INSOCTPND
{
    /// <summary>
    /// Interaction logic for FrmINSOCTPNDCopy.xaml
    /// </summary>
    public partial class FrmINSOCTPNDCopy
    {
        /// <summary>
        /// Static, so the caller can read it after the dialog closes. It is written on every OK
        /// that passes the empty check, including attempts later rejected.
        /// </summary>
        public static DateTime ngay_ct;
        public FrmINSOCTPNDCopy()
        {
            InitializeComponent();
        }

        private void FrmCopy_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtNgay_ct_old.Value = StartUpTrans.DsTrans.Tables[0].Rows[FrmINSOCTPND.iRow]["ngay_ct"];
            this.txtNgay_ct_new.Value = DateTime.Now.Date;
            txtNgay_ct_new.Focus();
        }

        void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // An unset editor gives DateTime.MinValue, and blank text is caught as well; either
            // case skips the remaining checks.
            if ((this.txtNgay_ct_new.dValue == DateTime.MinValue) || (string.IsNullOrEmpty(this.txtNgay_ct_new.Text.Trim().ToString())))
            {
                JalroTra.ExMessageBox.Show(555, "Ngày chứng từ mới không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct_new.Focus();
            }
            else
            {
                ngay_ct = txtNgay_ct_new.dValue.Date;
                if (!SysFunc.CheckValidNgayKs(JalroTra.StartupBase.SysObj, ngay_ct.Date))
                {
                    JalroTra.ExMessageBox.Show(565, "Ngày chứng từ mới phải sau ngày khóa sổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct_new.Focus();
                }
                else if (!txtNgay_ct_new.IsValueValid)
                {
                    JalroTra.ExMessageBox.Show(570, "Ngày chứng từ mới không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct_new.Focus();
                }
                else if (Convert.ToDateTime(txtNgay_ct_new.Value) < NgayTC.GetStartDate(JalroTra.Sys.Var.M_NGAY_KY1))
                {
                    JalroTra.ExMessageBox.Show(575, "Ngày chứng từ mới phải sau ngày mở sổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct_new.Focus();
                }
                else
                {
                    // Setting DialogResult closes the window; each failing branch instead
                    // refocuses the editor so the user can retry.
                    this.DialogResult = true;
                }
            }
        }
    }
}
