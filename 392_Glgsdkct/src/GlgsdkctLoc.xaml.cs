using System;
using System.Windows;
using JalroTra;
using SmReport;

namespace Glgsdkct
{
    /// <summary>
    /// The period of the journal voucher registrations (StartUp.cs:117): ngay_ct1 and ngay_ct2 of
    /// the DataContext row and the unit txtMa_dvcs. ShowDialog is true only after OK passed.
    /// </summary>
    public partial class GlgsdkctLoc : FormFilter
    {
        private bool bIsOK = false;

        public GlgsdkctLoc()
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
            txtNgay_ct1.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!IsDate(txtNgay_ct1.Value) || !txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(2355, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return;
            }
            if (!IsDate(txtNgay_ct2.Value) || !txtNgay_ct2.IsValueValid || (DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                ExMessageBox.Show(2360, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }
            bIsOK = true;
            Close();
        }

        internal static bool IsDate(object value)
        {
            return value is DateTime;
        }
    }
}
