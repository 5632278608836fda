using System;
using System.Windows;
using JalroTra;
using SmReport;

namespace GLTH1T
{
    /// <summary>
    /// F11 of the account summary, after GLSO1FC's F10: keep ledger accounts (tk_sc), one
    /// account prefix, or accounts up to a level (detail accounts only if ticked); StartUp reads
    /// the choice and filters the grid.
    /// </summary>
    public partial class GLTH1TF10 : FormFilter
    {
        public GLTH1TF10()
        {
            InitializeComponent();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // LoaiSc is stored before DialogResult is set, because setting it closes the dialog.
            StartUp.LoaiSc = txtSc.Text;
            DialogResult = true;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtSc.Text = StartUp.LoaiSc;
            Dispatcher.BeginInvoke(new Action(() => { rdoSc.Focus(); }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void txtNum_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }
    }
}
