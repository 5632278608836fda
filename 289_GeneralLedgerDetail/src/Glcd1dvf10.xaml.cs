/*
 * Confirm dialog that copies the txtSc editor's text into the shared StartUp.LoaiSc value and
 * closes with a true result; it also focuses rdoSc on load.
 */
using System;
using System.Windows;
using Infragistics.Windows.Editors;
using JalroTra;
using SmReport;

namespace GeneralLedgerDetail
{
    public partial class AccountFilterForm
    {

        public AccountFilterForm()
        {
            InitializeComponent();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            StartUp.LoaiSc = ((ValueEditor)txtSc).Text;
            DialogResult = true;
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Queued at Background priority so the focus request runs after the form has finished
            // loading.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                rdoSc.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void txtNum_GotFocus(object sender, RoutedEventArgs e)
        {
            var t = sender as NumericTextBox;
            t.SelectAll();
        }

    }
}
