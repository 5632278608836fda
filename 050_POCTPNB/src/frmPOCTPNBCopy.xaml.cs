/*
 * Asks for a new document date for the record at FrmPoctpnb.iRow, showing that record's current
 * date and defaulting the new date to today. On OK the date is checked in turn: present, accepted
 * by CheckValidNgayKs, valid in the editor, and not before the start date. Only then is
 * DialogResult set to true. The chosen date is left in the static ngay_ct for the caller to read.
 */
using System;
using System.Windows;
using LorlaNor;
using SmVcLib4;
using DalnoLio;

namespace POCTPNB
{
    /// <summary>
    /// Interaction logic for FrmPoctpnbCopy.xaml
    /// </summary>
    public partial class FrmPoctpnbCopy : DalnoLio.Form
    {
        /// <summary>
        /// Static so the caller can read it after the form closes. It is assigned before the later
        /// checks, so it is only meaningful once DialogResult is true.
        /// </summary>
        public static DateTime ngay_ct;
        public FrmPoctpnbCopy()
        {
            InitializeComponent();
        }

        private void FrmCopy_Loaded(object sender, RoutedEventArgs e)
        {
            // Indexes Rows directly, not the default view.
            txtNgay_ct_old.Value = StartUpTrans.DsTrans.Tables[0].Rows[FrmPoctpnb.iRow]["ngay_ct"];
            txtNgay_ct_new.Value = DateTime.Now.Date;
            txtNgay_ct_new.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {

            // Rejects both an editor value of default(DateTime) and blank text.
            if ((txtNgay_ct_new.dValue == default(DateTime) || string.IsNullOrEmpty(txtNgay_ct_new.Text.Trim().ToString())))
            {
                ExMessageBox.Show(755, "Ngày chứng từ mới không hợp lệ!", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                txtNgay_ct_new.Focus();

                return;
            }

            ngay_ct = txtNgay_ct_new.dValue.Date;
            // Only the date part is checked, and any date that CheckValidNgayKs returns false for
            // is rejected.
            if (!LorlaNor.SysFunc.CheckValidNgayKs(ngay_ct.Date))
            {
                ExMessageBox.Show(765, "Ngày chứng từ mới phải sau ngày khóa sổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct_new.Focus();
                return;
            }

            if (!txtNgay_ct_new.IsValueValid)
            {
                DalnoLio.ExMessageBox.Show(770, "Ngày chứng từ mới không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct_new.Focus();
                return;
            }
            // A date equal to the start date passes.
            if (Convert.ToDateTime(txtNgay_ct_new.Value) < NgayTC.GetStartDate(Sys.Var.M_NGAY_KY1))
            {
                ExMessageBox.Show(775, "Ngày chứng từ mới phải sau ngày mở sổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct_new.Focus();
                return;
            }

            this.DialogResult = true;
        }
    }
}
