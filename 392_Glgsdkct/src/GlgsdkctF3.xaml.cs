using System;
using System.Windows;
using JalroTra;

namespace Glgsdkct
{
    /// <summary>
    /// The registration of one journal voucher (StartUp.cs AddNewEntries/EditEntries): the columns
    /// of the DataContext row (the browse table's loc, ngay_ct1/2, ma_ct_gs, tk, no_co, tk_du,
    /// ma_bpht, ma_vv, ma_dvcs, uu_tien, so_tu_dong, stt, so_lo, dien_giai). The caller then reads
    /// the period, voucher codes, accounts, job, unit and txtLoc. ShowDialog is true only after OK.
    /// </summary>
    public partial class GlgsdkctF3 : Form
    {
        public static readonly DependencyProperty IsEditModeProperty =
            DependencyProperty.Register("IsEditMode", typeof(bool), typeof(GlgsdkctF3), new UIPropertyMetadata(false));

        public bool IsEditMode
        {
            get { return (bool)GetValue(IsEditModeProperty); }
            set { SetValue(IsEditModeProperty, value); }
        }

        private bool bIsOK = false;

        public GlgsdkctF3()
        {
            InitializeComponent();
        }

        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bIsOK;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtLoc.Focus();
        }

        /// <summary>An empty box falls back to 2 (no filter), as in the family's voucher form.</summary>
        private void txtLoc_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtLoc.Text.Trim() == "") txtLoc.Value = 2;
        }

        /// <summary>An empty box falls back to 1 (debit).</summary>
        private void txtNo_co_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNo_co.Text.Trim() == "") txtNo_co.Value = 1;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!(txtNgay_ct1.Value is DateTime) || !txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(2355, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return;
            }
            if (!(txtNgay_ct2.Value is DateTime) || !txtNgay_ct2.IsValueValid || (DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                ExMessageBox.Show(2360, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }
            txtLoc_LostFocus(null, null);
            txtNo_co_LostFocus(null, null);
            bIsOK = true;
            Close();
        }
    }
}
