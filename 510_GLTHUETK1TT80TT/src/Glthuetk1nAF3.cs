/*
 * Shows a dialog of amount and tax fields and reports whether the user confirmed it. Callers call
 * ShowDialog, which blocks and returns true only after the OK handler ran. When an amount box
 * loses focus, its tax is recomputed as amount times rate over 100.
 */
namespace GLTHUETK1TT80TT {
    
    
    public partial class Glthuetk1nAF3 : SmReport.FormFilter {
        
        /// <summary>
        /// Stays false unless OK is pressed, so any other close returns false.
        /// </summary>
        private bool bResult = false;

        public Glthuetk1nAF3()
        {
            this.InitializeComponent();
        }

        public bool ShowDialog()
        {
            // Blocks until Close; the base result is ignored.
            base.ShowDialog();
            return bResult;
        }

        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            bResult = true;
            this.Close();
        }

        private void FrmGlthuetk1nAF3_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);
            txtDs_nt.Format = txtThue_nt.Format = StartUp.Ip_tien_nt;
            txtDs.Format = txtThue.Format = StartUp.Ip_tien;
            txtDs.Focus();
        }

        private void txtGotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            (sender as JalroTra.NumericTextBox).SelectAll();
        }

        private void txtDs_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Example: 200000 at rate 10 gives 20000, then rounded with StartUp.M_ROUND.
            txtThue.Value = LorlaNor.SysFunc.Round(txtDs.nValue * txtThueSuat.nValue / 100, StartUp.M_ROUND);
        }

        private void txtDs_nt_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Uses the same rate box as the other amount, but rounds with StartUp.M_ROUND_NT.
            txtThue_nt.Value = LorlaNor.SysFunc.Round(txtDs_nt.nValue * txtThueSuat.nValue / 100, StartUp.M_ROUND_NT);
        }
    }
}
