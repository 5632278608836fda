using System;
using System.Windows;
using JalroTra;
using SmReport;

namespace Glcd1dv
{
    /// <summary>
    /// F11 filter of the browse: one of ledger accounts only (rdoSc with "1"), an account prefix
    /// (rdoTk) or accounts up to a level (rdoBac, optionally detail accounts only). StartUp builds
    /// the row filter from the checked option after OK.
    /// </summary>
    public partial class AccountFilterDialog : FormFilter
    {
        public AccountFilterDialog()
        {
            InitializeComponent();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                rdoSc.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void txtNum_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }
    }
}
