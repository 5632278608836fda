/*
 * Dialog that shows the date of the currently selected voucher row, asks for a new date, and
 * closes with DialogResult true only after that date passes three checks in order, leaving it in
 * the static ngay_ct for the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SmVcLib4;
using Infragistics.Windows.DataPresenter;

using Infragistics.Windows.Editors;


namespace AccountsPayableVoucher
{
    /// <summary>
    /// Interaction logic for FrmAPCTPN2Copy.xaml
    /// </summary>
    public partial class FrmAPCTPN2Copy : DalnoLio.Form
    {
        /// <summary>
        /// Static, so it outlives the dialog; it is set only on success, otherwise keeping its
        /// earlier value.
        /// </summary>
        public static DateTime ngay_ct;
        public FrmAPCTPN2Copy()
        {
            InitializeComponent();
        }

        private void FrmCopy_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = SmLib4.SysFunc.Cat_Dau(this.Title);
            // Uses CollectionVoucherForm.iRow as the row index into the first table, so it must be
            // set before loading.
            txtNgay_ct_old.Value = StartUpTrans.DsTrans.Tables[0].Rows[CollectionVoucherForm.iRow]["ngay_ct"];
            txtNgay_ct_new.Value = DateTime.Now.Date;
            txtNgay_ct_new.Focus();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            // The first failed check shows a message and refocuses the field, keeping the dialog
            // open; an empty value counts as invalid.
            if (!this.txtNgay_ct_new.IsValueValid || this.txtNgay_ct_new.Value == DBNull.Value)
            {
                DalnoLio.ExMessageBox.Show(460, "Ngày chứng từ mới không hợp lệ!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtNgay_ct_new.Focus();
                this.txtNgay_ct_new.SelectAll();
            }
            else
                if (!SmLib4.SysFunc.CheckValidNgayKs(this.txtNgay_ct_new.dValue))
                {
                    DalnoLio.ExMessageBox.Show(465, "Ngày hạch toán phải sau ngày khóa sổ!",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    this.txtNgay_ct_new.Focus();
                }
                else
                    if (!SmLib4.SysFunc.CheckValidNgayMs(this.txtNgay_ct_new.dValue))
                    {
                        DalnoLio.ExMessageBox.Show(470, "Ngày hạch toán phải sau ngày mở sổ!",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);

                        this.txtNgay_ct_new.Focus();
                    }
                    else
                    {
                        // Only the date part is kept.
                        ngay_ct = this.txtNgay_ct_new.dValue.Date;
                        this.DialogResult = true;
                    }
        }
    }
}
