using System;
using System.Windows;
using JalroTra;

namespace Glgsdkct
{
    /// <summary>
    /// The copy of journal voucher registrations (StartUp.cs:420): the posting date and the new
    /// period (ngay_lo, ngay_ct1, ngay_ct2, ngay_lo1 of the DataContext row). ShowDialog is true
    /// only after OK found the new period valid.
    /// </summary>
    public partial class GlgsdkctF5 : Form
    {
        private bool bIsOK = false;

        public GlgsdkctF5()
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
            txtNgay_lo.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!(txtNgay_lo.Value is DateTime) || !txtNgay_lo.IsValueValid)
            {
                ExMessageBox.Show(920, StartupBase.SysObj, "Ngày ghi sổ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_lo.Focus();
                return;
            }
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
            bIsOK = true;
            Close();
        }
    }
}
