/*
 * Dialog for entering revenue and tax amounts in local and foreign currency, where each tax box is
 * computed from its revenue box and the tax-rate box. ShowDialog returns true only when the OK
 * handler ran before the window closed.
 */
using System.Windows;
using JalroTra;
using LorlaNor;
using SmReport;
using System.Windows.Controls;

namespace Glthuetk1TT119TT
{
    /// <summary>
    /// Interaction logic for Glthuetk1nAF3.xaml
    /// </summary>
    public partial class Glthuetk1nAF3 : FormFilter
    {
        /// <summary>
        /// Stays false unless the OK handler runs, so closing the window any other way makes
        /// ShowDialog report false.
        /// </summary>
        private bool bResult;

        public Glthuetk1nAF3()
        {
            bResult = false;
            InitializeComponent();
        }

        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            bResult = true;
            Close();
        }

        private void FrmGlthuetk1nAF3_Loaded(object sender, RoutedEventArgs e)
        {
            SysFunc.LoadIcon(this);
            // Foreign-currency boxes share one display format and local-currency boxes another.
            txtThue_nt.Format = txtDs_nt.Format = StartUp.Ip_tien_nt;
            txtThue.Format = txtDs.Format = StartUp.Ip_tien;
            txtDs.Focus();
        }

        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }

        private void txtDs_LostFocus(object sender, RoutedEventArgs e)
        {
            // Tax is revenue times the rate taken as a percent, rounded to StartUp.M_ROUND; for
            // example, 1000000 at rate 10 gives 100000.
            txtThue.Value = SysFunc.Round((txtDs.nValue*txtThueSuat.nValue)/100, StartUp.M_ROUND);
        }

        private void txtDs_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same as the local-currency case, but rounded with the foreign-currency setting.
            txtThue_nt.Value = SysFunc.Round((txtDs_nt.nValue*txtThueSuat.nValue)/100, StartUp.M_ROUND_NT);
        }
    }
}
