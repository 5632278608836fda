using System;
using System.Windows;
using JalroTra;

namespace ZCGLDMKCVV
{
    /// <summary>
    /// Filter window of the list (StartUp.Run): the year. OK stores it in StartUp.g_nam and opens
    /// the browse through StartUp.CallGridVouchers(true); Cancel closes.
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        public FrmLoc()
        {
            InitializeComponent();
        }

        private void FrmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            BindingSysObj = StartupBase.SysObj;
            txtYear.Value = StartUp.g_nam > 0 ? StartUp.g_nam : DateTime.Today.Year;
            txtYear.Focus();
        }

        private void txtYear_GotFocus(object sender, RoutedEventArgs e)
        {
            txtYear.SelectAll();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            int year = Convert.ToInt32(txtYear.nValue);
            if (year < 1900 || year > 2079)
            {
                ExMessageBox.Show(StartupBase.SysObj, "Năm từ 1900 đến 2079!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus();
                return;
            }
            StartUp.g_nam = year;
            Hide();
            StartUp.CallGridVouchers(true);
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
